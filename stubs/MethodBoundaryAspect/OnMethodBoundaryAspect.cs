// Stand-in for the MethodBoundaryAspect.Fody package (not served here): only the members this app uses.
// No weaver is served, so these aspects never run: the attributes compile and nothing calls them.
using System;
using System.Reflection;

namespace MethodBoundaryAspect.Fody.Attributes
{
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs arg)
        {
        }

        public virtual void OnExit(MethodExecutionArgs arg)
        {
        }

        public virtual void OnException(MethodExecutionArgs arg)
        {
        }
    }

    public class MethodExecutionArgs
    {
        public MethodBase Method { get; set; }
        public Exception Exception { get; set; }
        public FlowBehavior FlowBehavior { get; set; }
        public object ReturnValue { get; set; }
    }

    public enum FlowBehavior
    {
        Default,
        Return
    }
}
