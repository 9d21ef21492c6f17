/*
 * Runs the shared startup sequence with a default settings object, all flags on, when none is
 * given.
 */
using System;

namespace GALMEZA.Settings.Startup
{
    public static class BasicAppStartup
    {
        public static void Initialize(BasicAppStartupSettings startupSettings = null, Action onMutexTaken = null)
        {
            var startupObject = new AppStartupBase<BasicAppStartupSettings>(startupSettings ?? new BasicAppStartupSettings(), onMutexTaken);
            startupObject.Initialize();
        }
    }
}
