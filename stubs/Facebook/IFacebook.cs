// Stands in for the Facebook SDK's IFacebook namespace, which the game imports but does not use;
// C# needs a type in a namespace for `using IFacebook;` to compile.
namespace IFacebook
{
    internal class Placeholder
    {
    }
}
