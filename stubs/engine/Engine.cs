// Stand-in for the engine host's side that an app sees: the engine object, the app interface,
// input devices and tracing. The host (examples/BoticaHost) maps the drivers, moves the trackers
// and passes the keys.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Goblin.Engine.Devices;
using Goblin.Engine.Scene;

namespace Goblin.Engine
{
    public interface IApp : IDisposable
    {
        void Init(Engine engine);
        void SceneGraphInit(Device device);
        void SceneGraphInited(Device device);
        void FrameMove(Device device, float fps, float elapsedTime);
    }

    public class Engine
    {
        public Button trackedCameraBtn = new Button();
        public event KeyboardCallback keyEvent;
        public FirstPersonCamera dxFirstPersonCamera = new FirstPersonCamera();
        public SceneGraph sceneGraph = new SceneGraph();
        public CameraNode nodeCamera;
        public bool useTrackedCamera;
        public InputMapper inputMapper = new InputMapper();

        public Engine()
        {
            // The engine's own handler runs before any the app adds.
            trackedCameraBtn.Click += (sender, e) => useTrackedCamera = !useTrackedCamera;
        }

        /// <summary>The host passes each key here.</summary>
        public void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp) => keyEvent?.Invoke(key, isKeyDown, isKeyUp);
    }
}

namespace Goblin.Engine.Devices
{
    /// <summary>The drivers the host has mapped, by name; null for one not mapped.</summary>
    public class InputMapper
    {
        private readonly Dictionary<string, InputDeviceDriver> drivers = new Dictionary<string, InputDeviceDriver>();

        public InputDeviceDriver this[string name]
        {
            get => drivers.TryGetValue(name, out InputDeviceDriver driver) ? driver : null;
            set => drivers[name] = value;
        }
    }

    public class InputDeviceDriver
    {
        public Dictionary<string, object> Inputs = new Dictionary<string, object>();

        public object GetInputByName(string name) => Inputs.TryGetValue(name, out object input) ? input : null;
    }

    /// <summary>A tracked sensor; the host sets its position.</summary>
    public class InputDevice_6DOF
    {
        public Vector3 Position;

        public Matrix Pose => Matrix.FromNumerics(System.Numerics.Matrix4x4.CreateTranslation(Position.X, Position.Y, Position.Z));
    }
}

namespace Goblin.Engine.Utilities
{
    public static class MyTrace
    {
        public static void Log(string message) => Console.WriteLine(message);
        public static void Log(System.Diagnostics.TraceLevel level, string message) => Console.WriteLine(level + ": " + message);
        public static void WriteLine(string message) => Console.WriteLine(message);
    }
}
