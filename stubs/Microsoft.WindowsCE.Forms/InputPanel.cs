// Stands in for the device SDK's Microsoft.WindowsCE.Forms.InputPanel (the soft input panel).
using System;
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private bool _Enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return _Enabled; }
            // Only records the flag and raises the event; on a device, the real InputPanel also
            // shows or hides the soft input panel.
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    if (EnabledChanged != null)
                        EnabledChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
