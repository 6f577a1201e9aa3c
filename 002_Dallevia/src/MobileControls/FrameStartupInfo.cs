using System;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// What a frame needs to be built again: its type and the parameters of its RestoreFrame.
    /// </summary>
    public class FrameStartupInfo
    {
        private Type _Type;
        private object[] _Params;

        public Type Type
        {
            get { return _Type; }
        }

        public object[] Params
        {
            get { return _Params; }
        }

        public FrameStartupInfo(Type Type, params object[] Params)
        {
            _Type = Type;
            _Params = Params;
        }
    }
}
