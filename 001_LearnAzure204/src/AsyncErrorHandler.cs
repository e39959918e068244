/*
 * Logs any exception passed in as an error tagged AsyncErrorHandler.
 */
using System;

namespace LearnAzure204
{
    public static class AsyncErrorHandler
    {
        public static void HandleException(Exception exception)
        {
            Services.Logger.Error("AsyncErrorHandler", exception);
        }
    }
}
