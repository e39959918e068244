/*
 * Method aspect that logs an exception under the upper-cased method name and makes the method
 * return null instead of rethrowing.
 */
using System;
using MethodBoundaryAspect.Fody.Attributes;

namespace LearnAzure204
{
    public class HandleExceptionsAttribute : OnMethodBoundaryAspect
    {
        public override void OnException(MethodExecutionArgs args)
        {
            Services.Logger.Error(args.Method.Name?.ToUpper(), args.Exception);
            args.FlowBehavior = FlowBehavior.Return;
            args.ReturnValue = null;
        }
    }
}
