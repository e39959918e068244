/*
 * Method aspect that writes INFO log lines when each marked method is entered and exited.
 */
using MethodBoundaryAspect.Fody.Attributes;

namespace LearnAzure204
{
	public class LogCallAttribute : OnMethodBoundaryAspect
	{
		public override void OnEntry(MethodExecutionArgs args)
		{
			Services.Logger.Log("Enter " + args.Method.Name, null, "INFO");
		}

		public override void OnExit(MethodExecutionArgs args)
		{
			Services.Logger.Log("Exit " + args.Method.Name, null, "INFO");
		}
	}
}
