// Stands in for the CnControls namespace (an on-screen joystick package), which the game imports but
// does not use; C# needs a type in a namespace for `using CnControls;` to compile.
namespace CnControls
{
    internal class Placeholder
    {
    }
}
