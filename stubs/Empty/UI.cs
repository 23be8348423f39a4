// Stands in for the UI namespace of an outside UI package, which the game imports but does not use;
// C# needs a type in a namespace for `using UI;` to compile.
namespace UI
{
    internal class Placeholder
    {
    }
}
