// Stand-in for UniVRM's UniHumanoid (HumanPoseTransfer) and VRMShaders (the await callers).
using System.Threading.Tasks;
using UnityEngine;

namespace UniHumanoid
{
    // The project only attaches it as the model's pose holder; no pose source is ever given, so
    // it leaves the bones to the Animator.
    public class HumanPoseTransfer : MonoBehaviour
    {
    }
}

namespace VRMShaders
{
    public interface IAwaitCaller
    {
        // Stand-in's own: lets the loader pause between its steps.
        Task NextFrame();
    }

    // Spreads a load over frames: resumes through the engine's SynchronizationContext, next frame.
    public class RuntimeOnlyAwaitCaller : IAwaitCaller
    {
        public async Task NextFrame()
        {
            await Task.Yield();
        }
    }

    // Runs a load's steps straight through.
    public class ImmediateCaller : IAwaitCaller
    {
        public Task NextFrame()
        {
            return Task.CompletedTask;
        }
    }
}
