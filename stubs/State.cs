// Stands in for the Ramco VirtualWorks runtime: the request state of Ramco.VW.RT.State.
namespace Ramco.VW.RT.State
{
    public class VWRequestState
    {
    }
}
