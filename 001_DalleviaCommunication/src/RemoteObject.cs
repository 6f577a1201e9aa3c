/*
 * Base for objects that mirror remote data. Sync stamps LastSync with the current time, Desync
 * resets it to DateTime.MinValue, and InSync is true while that stamp is under 30 minutes old. The
 * static helpers parse strings from service replies and return 0 or DateTime.MinValue instead of
 * throwing.
 */
namespace Dallevia.Communication
{
    using System;
    using System.Runtime.CompilerServices;

    public abstract class RemoteObject
    {
        private const int SESSION_TIMEOUT = 30;

        protected DateTime _LastSync = DateTime.MinValue;

        protected RemoteObject()
        {
        }

        /// <summary>
        /// Any failure, including null, empty or out-of-range input, gives 0, so callers cannot
        /// tell a real "0" from a bad value.
        /// </summary>
        internal static int StringToInt(string Integer)
        {
            try
            {
                return int.Parse(Integer);
            }
            catch
            {
                return 0;
            }
        }

        internal static float StringToFloat(string Float)
        {
            try
            {
                // Always uses "." as the decimal separator whatever the current culture, so "3.5"
                // parses as 3.5.
                return float.Parse(Float, new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." });
            }
            catch
            {
                return 0.0f;
            }
        }

        internal static DateTime StringToDateTime(string Datetime)
        {
            try
            {
                // The text must match this pattern exactly, with a 24-hour clock; anything else
                // gives DateTime.MinValue.
                return DateTime.ParseExact(Datetime, "yyyy-MM-dd HH:mm:ss", null);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public virtual void Desync()
        {
            this.LastSync = DateTime.MinValue;
        }

        public virtual void Sync()
        {
            this.LastSync = DateTime.Now;
        }

        public abstract bool IsConsistent { get; }

        public virtual bool InSync
        {
            get
            {
                DateTime Now = DateTime.Now;
                // After Desync, LastSync is MinValue, so this stays false until the next Sync.
                return (Now.CompareTo(this.LastSync.AddMinutes(30.0)) < 0);
            }
        }

        public virtual DateTime LastSync
        {
            get
            {
                return this._LastSync;
            }
            protected set
            {
                this._LastSync = value;
            }
        }
    }
}
