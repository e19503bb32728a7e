// The start of the app: does the engine's part and no more. It creates the engine (mapping the
// head and hand trackers with --trackers), a device and Botica, starts the app, then reads
// commands from standard input, one a line, and disposes the app at the end of input.
using System;
using System.IO;
using System.Windows.Forms;
using Goblin.Apps;
using Goblin.Engine;
using Goblin.Engine.Devices;
using Goblin.Engine.Scene;
using Microsoft.DirectX.Direct3D;

public class Host
{
    public readonly Engine Engine = new Engine();
    public readonly Device Device = new Device();
    public readonly Botica App = new Botica();
    public readonly InputDevice_6DOF Head, Hand;

    public Host(bool trackers)
    {
        if (!trackers)
            return;
        var driver = new InputDeviceDriver();
        driver.Inputs["IS900_HMDTracker"] = Head = new InputDevice_6DOF();
        driver.Inputs["IS900_HandTracker"] = Hand = new InputDevice_6DOF();
        Engine.inputMapper["InterSenseDriver"] = driver;
    }

    public void Start()
    {
        App.Init(Engine);
        App.SceneGraphInit(Device);
        App.SceneGraphInited(Device);
    }

    /// <summary>Carries out one command; an unknown one is an error.</summary>
    public void Run(string line, TextWriter output)
    {
        string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        switch (words.Length == 0 ? "" : words[0])
        {
            case "frame":
                float seconds = words.Length > 1 ? Number(words[1]) : 0.1f;
                App.FrameMove(Device, 1 / seconds, seconds);
                break;
            case "key":
                Engine.OnKeyEvent((Keys)Enum.Parse(typeof(Keys), words[1], true), true, false);
                break;
            case "click":
                Engine.trackedCameraBtn.PerformClick();
                break;
            case "head":
            case "hand":
                InputDevice_6DOF tracker = words[0] == "head" ? Head : Hand;
                if (tracker == null)
                    throw new InvalidOperationException("no trackers (start with --trackers)");
                tracker.Position = new Microsoft.DirectX.Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                break;
            case "scene":
                foreach (Node node in Engine.sceneGraph.RootNode.Children)
                    Print(node, output);
                break;
            case "":
                break;
            default:
                throw new ArgumentException("unknown command '" + words[0] + "'");
        }
    }

    static float Number(string word) => float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);

    static void Print(Node node, TextWriter output)
    {
        var damagable = node as DamagableNode;
        var moving = node.Transformer as AccelerationTransformer;
        output.WriteLine("{0} | alive {1} | collidable {2} | {3} | at {4}{5}", node.Name,
            damagable == null ? "-" : damagable.isAlive.ToString(), node.Collidable,
            node.Transformer == null ? "-" : node.Transformer.GetType().Name, node.getPosition(),
            moving == null ? "" : " | velocity " + moving.Velocity + " | acceleration " + moving.Acceleration);
        foreach (Node child in node.Children)
            Print(child, output);
    }

    /// <summary>Carries out each line of input; a bad command prints an error and the next goes on.</summary>
    public void Run(TextReader input, TextWriter output)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            try
            {
                Run(line, output);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException ||
                                      e is InvalidOperationException)
            {
                output.WriteLine("error: " + e.Message);
            }
        }
    }

    static void Main(string[] args)
    {
        var host = new Host(Array.IndexOf(args, "--trackers") >= 0);
        host.Start();
        host.Run(Console.In, Console.Out);
        host.App.Dispose();
    }
}
