namespace CallaRen.Services
{
    /// <summary>
    /// One place to hear of exceptions nobody caught: the app domain's unhandled exceptions and
    /// faulted tasks whose exception was never observed (those are marked observed once raised).
    /// </summary>
    public static class MauiExceptions
    {
        public static event UnhandledExceptionEventHandler UnhandledException;

        static MauiExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                UnhandledException?.Invoke(sender, args);

            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                UnhandledException?.Invoke(sender, new UnhandledExceptionEventArgs(args.Exception, false));
                args.SetObserved();
            };
        }
    }
}
