/*
 * Declares an empty Frame subclass, a separate type that behaves exactly like Frame.
 */
using Xamarin.Forms;

namespace LearnAzure204.Controls
{
    public class CustomFrame : Frame
    {
    }
}
