/*
 * Wraps a control with its own Visible flag so a list can hide an entry without touching the
 * control; height and text are read through from the wrapped control.
 */
namespace Proto.Core.Controls
{
    internal class ListElementWrapper
    {
        public ProtoControl WrappedObject { get; private set; }

        public bool Visible { get; set; }
        public int Height
        {
            get
            {
                return WrappedObject.Height;
            }
        }

        public ListElementWrapper(ProtoControl c)
        {
            WrappedObject = c;
        }

        public override string ToString()
        {
            return WrappedObject.ToString();
        }
    }
}
