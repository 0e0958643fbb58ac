using MelonLoader;
using RebindControls;

[assembly: MelonInfo(typeof(RebindControlsMod), "RebindControls", "1.0.0", "RebindControls")]

namespace RebindControls
{
    /// <summary>
    /// The mod that MelonLoader creates: it reads the saved controls, joins the keybind editor, and
    /// ticks the controls, the listener and the Controls page every frame.
    /// </summary>
    public sealed class RebindControlsMod : MelonMod
    {
        internal static MelonLogger.Instance Log { get; private set; }

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            // Before the first Tick, so that Build prunes what was read.
            GameControls.Load();
            ControlsUi.Init();
        }

        public override void OnUpdate()
        {
            GameControls.Tick();
            Capture.Tick();
            ControlsUi.Tick();
        }
    }
}
