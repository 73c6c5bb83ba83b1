/*
 * Start calls a subclass's Listen before its Initialize; subclasses supply both steps.
 */
namespace IXVOTRA.BLL.NngService
{
    internal abstract class ServiceBase
    {
        protected abstract void Listen();

        protected abstract void Initialize();

        public void Start()
        {
            Listen();
            Initialize();
        }
    }
}
