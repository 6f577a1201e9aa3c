/*
 * A RemoteObject that adds nothing to base synchronization and always reports itself consistent.
 */
using System.Windows.Forms;

namespace Dallevia.Communication
{
    public class EditUser : RemoteObject
    {
        public override void Sync()
        {
            base.Sync();
        }

        public override bool IsConsistent
        {
            get { return true; }
        }
    }
}
