/*
 * Static logging facade over platform ILog and IThreadInfo services, which the static constructor
 * resolves once. It also reports handled errors to App Center Crashes.
 */
namespace Taxi.Diagnostics
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Microsoft.AppCenter.Crashes;
    using Xamarin.Forms;

    public static class Logger
    {
        private static readonly ILog InternalLog;
        private static readonly IThreadInfo InternalThreadInfo;

        static Logger()
        {
            InternalLog = DependencyService.Get<ILog>();
            InternalThreadInfo = DependencyService.Get<IThreadInfo>();
        }

        /// <summary>
        /// Conditional on DEBUG, so calls compiled without that symbol are removed together with
        /// their argument evaluation. The caller attributes fill in the member, file and line at
        /// each call site.
        /// </summary>
        [Conditional("DEBUG")]
        public static void WriteLine(string message = "", 
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int line = 0)
        {
            InternalLog.Log($"{memberName} in {filePath} at line {line} on thread {InternalThreadInfo.GetThreadName()}\n{message}");
        }

        public static void Native(string message)
        {
            InternalLog.NativeLog(message);
        }

        public static void TrackError(System.Exception exception, string message = null)
        {
            var properties = new Dictionary<string, string>();

            // The message property is attached only when one is given; otherwise an empty
            // dictionary is sent.
            if (message != null)  properties.Add("message", message);

            Crashes.TrackError(exception, properties);
        }
    }
}
