/*
 * Measures elapsed time in nanoseconds from a hardware performance counter, using static state
 * that all callers share. Start records the current tick count in a shared field, and Stop
 * converts the difference into nanoseconds stored in lastTime. A caller can instead keep the value
 * Start returns and pass it to Stop(long), so nested timings don't overwrite each other. When the
 * counter frequency can't be read, ticks fall back to Environment.TickCount milliseconds, or to
 * long.MinValue if that fallback is turned off. In verbose mode Start(string, string) and Stop
 * adjust a tab indent that ToString uses to nest labels.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Dallevia.Diagnostincs.Performance
{
    public static class HighPrecisionTimer
    {
        /// <summary>
        /// When true, Start(string, string) raises the indent depth, Stop lowers it, and Init
        /// starts its thread.
        /// </summary>
        static bool verbose = false;
        /// <summary>
        /// Nesting depth for Indend. Stop lowers it even after a bare Start(), which never raises
        /// it, so it can go below zero; the getter resets negatives to zero.
        /// </summary>
        static int indend = 0;
        static bool enabled = true;
        static bool initialized = false;
        static string NOT_INITIALIZED = "*Not initialized*";
        /// <summary>
        /// Tick count from the latest Start call, read by the parameterless Stop.
        /// </summary>
        static long ticks = 0;
        /// <summary>
        /// Filled at type initialization. GetFrequency stores 1 when QueryPerformanceFrequency
        /// fails, and IsSupported treats 1 as meaning there is no counter.
        /// </summary>
        static long frequency = GetFrequency();
        /// <summary>
        /// Nanoseconds per second, which Stop uses to scale elapsed ticks before dividing by ticks
        /// per second.
        /// </summary>
        static decimal multiplier = new decimal(NANOSECONDS);
        /// <summary>
        /// -1 until the first Stop; afterwards it holds the last measured duration in nanoseconds,
        /// never negative.
        /// </summary>
        static double lastTime = -1;
        private const int NANOSECONDS = 1000000000;
        static bool useEnvironmentTickCountIfUnsupported = true;

        #region Calculos

        /// <summary>
        /// Windows CE counter entry points in coredll; the frequency is reported in ticks per
        /// second.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern bool QueryPerformanceFrequency(ref long lpFrequency);

        [DllImport("coredll.dll")]
        private static extern bool QueryPerformanceCounter(ref long lpPerformanceCount);

        #endregion

        #region Configuracion

        public static bool Verbose
        {
            get { return verbose; }
            set { verbose = value; }
        }

        public static string Indend
        {
            get
            {
                if (indend < 0)
                {
                    indend = 0;
                }
                return new string('\t', indend);
            }
        }
        

        public static bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public static bool Initialized
        {
            get { return initialized; }
            // Only a change from false to true takes effect; once initialized, later assignments
            // are ignored.
            set { if (!initialized)
                {
                    initialized = value;
                }
            }
        }

        /// <summary>
        /// Devuelve el metodo con el que se ha llamado
        /// </summary>
        public static string ToString(Type Type, string MethodName)
        {
            return ToString(Type.ToString(), MethodName);
        }

        /// <summary>
        /// Devuelve el metodo con el que se ha llamado
        /// </summary>
        public static string ToString(string Type, string MethodName)
        {
            if (!Enabled)
                return "HighPrecisionTimer not Enabled";
            // With Enabled on, Indend adds one tab per open verbose Start, and '::' appears only
            // when a method name is given; two open levels with "Foo" and "Run" give two tabs then
            // "Foo::Run".
            return Indend + Type + (string.IsNullOrEmpty(MethodName) ? "" : "::") + MethodName;
        }

        public static bool UseEnvironmentTickCountIfUnsupported
        {
            get { return useEnvironmentTickCountIfUnsupported; }
            set { useEnvironmentTickCountIfUnsupported = value; }
        }

        #endregion

        #region Calculo de Ticks

        public static long Ticks
        {
            get { return GetTicks(); }
        }
        public static long Frequency
        {
            get
            {
                // GetFrequency normally fills the field at type initialization; a value of
                // long.MinValue makes this getter query it again.
                if (frequency == long.MinValue)
                {
                    QueryPerformanceFrequency(ref frequency);
                }
                return frequency;
            }
        }
        public static bool IsSupported
        {
            get { return Frequency != 1; }
        }
        public static double LastTime
        {
            get { return lastTime; }
        }

        public static double LastTimeInSeconds
        {
            // Converts nanoseconds to seconds rounded to four decimals, e.g. 2.5e8 ns gives 0.25.
            get { return Math.Round(LastTime / 1000000000d, 4); }
        }
        public static string LastTimeInSecondsToString
        {
            get
            {
                // Same conversion rounded to three decimals, but this returns the placeholder text
                // until Initialized is set.
                if (!Initialized)
                    return NOT_INITIALIZED;
                return Math.Round(LastTime / (double)NANOSECONDS, 3).ToString();
            }
        }

        /// Get PC's performance frequency in Ticks/second
        private static long GetFrequency()
        {
            // Writes straight into the static field; on failure 1 is stored so IsSupported reports
            // false.
            if (!(QueryPerformanceFrequency(ref frequency)))
                frequency = 1;
            return frequency;
        }

        /// Gets current performance counter in ticks
        private static long GetTicks()
        {
            long ticks = 0;
            // IsSupported is checked first, so the counter is not queried after the frequency read
            // failed.
            if (IsSupported && QueryPerformanceCounter(ref ticks))
            {
                return ticks;
            }
            // Fallback ticks are milliseconds, which is why Stop divides by 1000 instead of the
            // frequency to keep nanosecond units.
            if (useEnvironmentTickCountIfUnsupported)
                return Environment.TickCount;
            else
                return long.MinValue;
        }

        /// <summary>
        /// Lanza el godenador y devuelve el tiempo actual 
        /// </summary>
        public static long Start(Type Type, string Method)
        {
            if (!Initialized) return Start("Type.ToString()", Method);
            else return Start(Type.ToString(), Method);
        }
        /// <summary>
        /// Lanza el godenador y devuelve el tiempo actual 
        /// </summary>
        public static long Start(string Type, string Method)
        {
            if (!Enabled) return 0;
            long res = Start();
            // Only this overload raises the indent; the parameterless Start does not.
            if(Verbose)
                indend++;
            return res;
        }

        /// <summary>
        /// Lanza el godenador y devuelve el tiempo actual 
        /// </summary>
        public static long Start()
        {
            if (!Enabled)
                return 0;
            ticks = GetTicks();
            return ticks;
        }

        /// <summary>
        /// Devuelve lastTime
        /// </summary>
        public static double Stop()
        {
            return Stop(ticks);
        }

        /// <summary>
        /// Devuelve el tiempo transcurrido desde que se llamo a startedAt hasta el momento de la llamada
        /// </summary>
        public static double Stop(long startTime)
        {
            if (!Enabled)
                return 0;
            // Elapsed ticks times 1e9 divided by ticks per second gives nanoseconds. For example,
            // 7,159,090 ticks at 3,579,545 Hz gives 2e9 ns (2 seconds); in fallback mode, 250 ms
            // gives 250 × 1e9 / 1000 = 2.5e8 ns.
            lastTime = ((GetTicks() - startTime) * (double)multiplier) / (IsSupported ? frequency : 1000);
            // A negative difference, such as Environment.TickCount wrapping past int.MaxValue
            // between the two calls, is clamped to zero.
            if (lastTime < 0)
                lastTime = 0;

            if (Verbose)
                indend--;
            return lastTime;
        }

        /// <summary>
        /// Lanza un thread para mostrar informacion del thread
        /// </summary>
        public static long Init()
        {
            // The thread starts only in verbose mode, so Initialized stays false unless a caller
            // sets it, and LastTimeInSecondsToString keeps returning the placeholder.
            if (Enabled && Verbose)
            {
                Thread t = new Thread(InitThread);
                t.Start();
            }
            return 0;
        }

        private static void InitThread()
        {
            String sb = string.Concat(DateTime.Now.ToString("dd-MM-yy HH:mm:ss"), " ");
            sb = string.Concat(sb, string.Format("{0,11}", System.Threading.Thread.CurrentThread.ManagedThreadId), "\t");

            Initialized = true;
        }

        #endregion Calculo de Ticks
    }
}
