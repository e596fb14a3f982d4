// Stand-in for Unity's post-processing package (not its code): Options only turns the layer on and off.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour { }
}
