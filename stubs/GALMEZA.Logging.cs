// Stand-in for the GALMEZA.Logging sibling library, which no registry serves: sets up the global
// Serilog logger that the settings library writes to.
using Serilog;

namespace GALMEZA.Logging
{
    public static class GALMEZASerilog
    {
        public static void InitializeSerilog()
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console()
                .CreateLogger();
        }
    }
}
