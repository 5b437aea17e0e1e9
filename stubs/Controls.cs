// Stands in for the Ramco VirtualWorks runtime: the control types of Ramco.VW.RT.Web.Controls.
namespace Ramco.VW.RT.Web.Controls
{
    public interface IControl
    {
    }

    public interface IGlobalVariable
    {
    }
}
