/*
 * Model of one process step, identified only by its Name.
 */
namespace IXVOTRA.BLL.App.Steps
{
    public class NngSCPIProcessItem
    {
        public string Name { get; set; }
    }
}
