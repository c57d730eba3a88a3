// Stand-in for Unity's UI (UnityEngine.UI), which is not on these machines: only Text, a component
// that holds a string.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
