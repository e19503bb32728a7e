using System;
using System.Collections;
using System.IO;
using System.Linq;
using Goblin.Engine.Scene;
using Microsoft.DirectX;
using Xunit;

// Botica as the host example starts it: keys through the engine, the button clicked, frames moved.
public class AppTests
{
    static Host Start(bool trackers = false, params string[] glove)
    {
        if (glove.Length > 0)
            GloveTests.UseSamples(glove);
        else
            Environment.SetEnvironmentVariable("P5_GLOVE", null);
        var host = new Host(trackers);
        host.Start();
        return host;
    }

    static void Do(Host host, params string[] commands)
    {
        foreach (string command in commands)
            host.Run(command, TextWriter.Null);
    }

    static Node[] Find(Host host, string name)
    {
        var list = new ArrayList();
        host.Engine.sceneGraph.RootNode.find(name, list);
        return list.Cast<Node>().ToArray();
    }

    static Node[] Fired(Host host) => Find(host, "bolt").Where(b => b.Transformer is AccelerationTransformer).ToArray();

    static DamagableNode[] Alive(Host host) => Find(host, "robot").Cast<DamagableNode>().Where(r => r.isAlive).ToArray();

    static void Near(float x, float y, float z, Vector3 v)
    {
        Assert.Equal(new[] { x, y, z }, new[] { v.X, v.Y, v.Z }, (a, b) => Math.Abs(a - b) < 1e-3);
    }

    [Fact]
    public void StartBuildsTheLabAndTheFirstWave()
    {
        var host = Start();
        Assert.Equal(new[] { "lab", "bullseye", "Camera #1", "weapon", "bolt", "robot 0" },
                     host.Engine.sceneGraph.RootNode.Children.Cast<Node>().Select(n => n.Name));
        Assert.IsType<DXCameraTransformer>(host.Engine.nodeCamera.Transformer);
        Near(-5, 2, 3, host.Engine.nodeCamera.getPosition());
        var hero = (Node)host.Engine.nodeCamera.Children[0];
        Assert.Equal("hero", hero.Name);
        Assert.False(hero.Renderable);
        Near(-5, 1, 3, hero.getPosition());
        Assert.IsType<ChaseAITransformer>(Assert.Single(Alive(host)).Transformer);
    }

    [Fact]
    public void SpaceFiresAlongTheAimOnTheNextFrameAndReloads()
    {
        var host = Start();
        Do(host, "key Space");
        Assert.Empty(Fired(host));
        Matrix pose = Find(host, "bolt")[0].CombinedTransformationMatrix;
        var aim = new Vector3(pose.M31, pose.M32, pose.M33);
        aim.Normalize();
        Do(host, "frame");
        var bolt = (AccelerationTransformer)Assert.Single(Fired(host)).Transformer;
        Near(aim.X * 10, aim.Y * 10, aim.Z * 10, bolt.Velocity);
        Assert.Equal(2, Find(host, "bolt").Length);
        Do(host, "key Space", "frame", "frame 0.3", "key Space", "frame");
        Assert.Single(Fired(host));
        Do(host, "frame 0.2", "key Space", "frame");
        Assert.Equal(2, Fired(host).Length);
    }

    [Theory]
    [InlineData(40, 1)]
    [InlineData(20, 0)]
    public void GloveGestureFires(int indexBend, int fired)
    {
        var host = Start(false, "0 0 0 0 0 0 0 " + indexBend + " 0 0 0 0");
        Do(host, "frame", "frame");
        Assert.Equal(fired, Fired(host).Length);
        host.App.Dispose();
    }

    [Fact]
    public void KLaunchesTheBoltAtTheFirstLiveRobot()
    {
        var host = Start();
        var robot = Alive(host)[0];
        Vector3 start = new Vector3(-5, 2, 3), toRobot = robot.getPosition() - start;
        toRobot.Normalize();
        Do(host, "key K");
        Assert.False(robot.isAlive);
        var bolt = (AccelerationTransformer)Assert.Single(Fired(host)).Transformer;
        Near(-5, 2, 3, Fired(host)[0].getPosition());
        Near(toRobot.X * 10, toRobot.Y * 10, toRobot.Z * 10, bolt.Velocity);
        Assert.False(((Node)host.Engine.nodeCamera.Children[0]).Collidable);
        Do(host, "key K");
        Assert.Same(bolt, Fired(host)[0].Transformer);
        Do(host, "key Space", "frame");
        Assert.Equal(2, Fired(host).Length);
        Assert.Contains(Fired(host), b => b.Transformer == bolt);
    }

    [Fact]
    public void NSpawnsAWaveOneLarger()
    {
        var host = Start();
        Do(host, "key N");
        Assert.Equal(new[] { "robot 0", "robot 1", "robot 2" }, Find(host, "robot").Select(r => r.Name));
        Assert.Equal(3, Alive(host).Length);
    }

    [Fact]
    public void KilledRobotsFallAndWavesGrow()
    {
        var host = Start();
        Do(host, "key K", "frame");
        Assert.Equal(2, Alive(host).Length);
        var robot = Alive(host)[0];
        Vector3 stood = robot.getPosition();
        Do(host, "key K", "frame");
        var falling = Assert.IsType<AccelerationTransformer>(robot.Transformer);
        Near(0, -9.8f, 0, falling.Acceleration);
        Near(stood.X, stood.Y, stood.Z, robot.getPosition());
        Assert.True(robot.MyMeshCont.FineGrainCD && robot.Collidable);
        Assert.Single(Alive(host));
        falling.Acceleration = new Vector3();
        Do(host, "frame");
        Assert.False(robot.Collidable);
        Do(host, "key K", "frame");
        Assert.Equal(3, Alive(host).Length);
    }

    [Fact]
    public void SpawnVolumeComesFromTheLabFloorAndTheCorridor()
    {
        Environment.SetEnvironmentVariable("P5_GLOVE", null);
        var host = new Host(false);
        var floor = new Node("LabFloor_801") { MyMeshCont = new MeshContainer() };
        floor.Bounds.min = new Vector3(1, 0, 1);
        floor.Bounds.max = new Vector3(3, 0, 3);
        var corridor = new Node("S_Corridor_Sep_1001") { MyMeshCont = new MeshContainer() };
        corridor.Bounds.max = new Vector3(0, 2.5f, 0);
        var wall = new Node("Wall_1") { MyMeshCont = new MeshContainer() };
        foreach (var node in new[] { floor, corridor, wall })
            host.Engine.sceneGraph.AddNode(node);
        host.Start();
        Assert.True(floor.MyMeshCont.FineGrainCD && corridor.MyMeshCont.FineGrainCD && wall.MyMeshCont.FineGrainCD);
        Do(host, "key N", "key N", "key N");
        foreach (var robot in Find(host, "robot"))
        {
            Vector3 p = robot.getPosition();
            Assert.True(p.X >= 1 && p.X <= 3 && p.Y >= 0 && p.Y <= 2.5f && p.Z >= 1 && p.Z <= 3, p.ToString());
        }
    }

    [Fact]
    public void TrackedCameraButtonFollowsTheHeadTrackerWhenMapped()
    {
        var host = Start();
        Do(host, "click");
        Assert.True(host.Engine.useTrackedCamera);
        Assert.IsType<DXCameraTransformer>(host.Engine.nodeCamera.Transformer);
        host = Start(true);
        Do(host, "head 1 2 3", "click");
        Assert.IsType<TrackerTransformer>(host.Engine.nodeCamera.Transformer);
        Near(1, 2, 3, host.Engine.nodeCamera.getPosition());
        Do(host, "click");
        Near(-5, 2, 3, host.Engine.nodeCamera.getPosition());
    }

    [Fact]
    public void CrossbowFollowsTheHandTrackerOrSitsBeforeTheCamera()
    {
        Near(-5, 1.85f, 4, Find(Start(), "weapon")[0].getPosition());
        var host = Start(true);
        Do(host, "hand 4 5 6");
        Near(4, 5, 6, Find(host, "weapon")[0].getPosition());
    }

    [Fact]
    public void DisposeReleasesTheAppsNodes()
    {
        var host = Start();
        Do(host, "key Space", "frame");
        host.App.Dispose();
        Assert.Equal(new[] { "lab", "bullseye", "Camera #1", "bolt" },
                     host.Engine.sceneGraph.RootNode.Children.Cast<Node>().Select(n => n.Name));
        Assert.Empty(host.Engine.nodeCamera.Children);
        Assert.Single(Fired(host));
    }

    [Fact]
    public void HostCommandsPrintTheSceneAndReportBadLines()
    {
        var host = Start();
        var output = new StringWriter();
        host.Run(new StringReader("key Space\nframe\nscene\nfly\nframe x\nhead 1 2 3\n"), output);
        string[] lines = output.ToString().Split('\n');
        Assert.Contains(lines, l => l.StartsWith("bolt | alive - | collidable True | AccelerationTransformer | at (-5, 1.85, 4) | velocity"));
        Assert.Contains("weapon | alive - | collidable False | CombinerTransformer | at (-5, 1.85, 4)", output.ToString());
        Assert.Equal(3, lines.Count(l => l.StartsWith("error: ")));
    }
}
