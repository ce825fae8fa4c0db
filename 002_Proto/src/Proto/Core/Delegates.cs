/*
 * Declares shared enums and delegate signatures: a four-way direction, text alignment, and
 * callbacks that take a job, return an object, draw on Graphics or handle a key.
 */
using System.Drawing;

using Proto.Core.Utilities;
using Proto.Core;
namespace Proto.Core
{
    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }

    public delegate void JobDelegate(Job j);
    public delegate object ProtoActionHandle();
    public delegate void ProtoDrawHandler(Graphics g);
    public delegate bool ProtoKeyHandler(ProtoKey key);

    public enum TextAlign
    {
        Left,
        Right,
        Center
    }
}
