/*
 * Method aspect that logs an exception under the upper-cased method name, makes the method return
 * null instead of throwing, then shows an error alert.
 */
using MethodBoundaryAspect.Fody.Attributes;

namespace LearnAzure204
{
    public class HandleExceptionsAlertAttribute : OnMethodBoundaryAspect
    {
        public override void OnException(MethodExecutionArgs args)
        {
            Services.Logger.Error(args.Method?.Name?.ToUpper(), args.Exception);
            args.FlowBehavior = FlowBehavior.Return;
            args.ReturnValue = null;
            App.Error("Error in " + args.Method?.Name + ": " + args.Exception.Message, "Error", "OK");
        }
    }
}
