// Stand-in for the engine's scene graph: nodes, poses, transformers, bounds and collision
// listeners; only what Botica and the host call. It computes poses; it renders nothing and runs no
// physics, collision detection or AI motion.
using System;
using System.Collections;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Goblin.Engine.Devices;
using N = System.Numerics;

namespace Goblin.Engine.Scene
{
    /// <summary>
    /// A pose kept as scale, rotation and translation apart; its matrix is S * R * T.
    /// </summary>
    public class Xfrm
    {
        private float factor = 1;
        private N.Matrix4x4 rotation = N.Matrix4x4.Identity;
        private N.Vector3 translation;

        public void scale(float f) => factor *= f;

        // Each turn comes after the earlier ones.
        public void rotateX(float angle) => rotation *= N.Matrix4x4.CreateRotationX(angle);
        public void rotateY(float angle) => rotation *= N.Matrix4x4.CreateRotationY(angle);
        public void rotateZ(float angle) => rotation *= N.Matrix4x4.CreateRotationZ(angle);

        /// <summary>Moves the pose in its parent's space.</summary>
        public void translate(float x, float y, float z) => translation += new N.Vector3(x, y, z);
        public void translate(Vector3 v) => translate(v.X, v.Y, v.Z);

        public Matrix position
        {
            get => Matrix.FromNumerics(N.Matrix4x4.CreateScale(factor) * rotation * N.Matrix4x4.CreateTranslation(translation));
            set
            {
                N.Matrix4x4.Decompose(value.ToNumerics(), out N.Vector3 s, out N.Quaternion r, out translation);
                factor = s.X;
                rotation = N.Matrix4x4.CreateFromQuaternion(r);
            }
        }

        public Xfrm Copy() => (Xfrm)MemberwiseClone();
    }

    public class Transformer
    {
        public Xfrm current = new Xfrm();
        public ArrayList CollisionListeners = new ArrayList();

        public void AddCollisionListener(CollisionListener listener) => CollisionListeners.Add(listener);

        /// <summary>The pose this transformer gives its node, relative to the node's parent.</summary>
        public virtual Matrix TransformationMatrix => current.position;
    }

    /// <summary>Places its node relative to another transformer: baseXfrm, then the parent's pose.</summary>
    public class CombinerTransformer : Transformer
    {
        public Xfrm baseXfrm = new Xfrm();
        private readonly Transformer parent;

        public CombinerTransformer(Transformer parent) { this.parent = parent; }

        public override Matrix TransformationMatrix => baseXfrm.position * parent.TransformationMatrix;
    }

    public class DXCameraTransformer : Transformer
    {
        private readonly FirstPersonCamera camera;

        public DXCameraTransformer(FirstPersonCamera camera) { this.camera = camera; }

        public override Matrix TransformationMatrix => current.position * camera.WorldMatrix;
    }

    public class TrackerTransformer : Transformer
    {
        private readonly InputDevice_6DOF sensor;

        public TrackerTransformer(InputDevice_6DOF sensor) { this.sensor = sensor; }

        public override Matrix TransformationMatrix => current.position * sensor.Pose;
    }

    /// <summary>Holds a velocity and an acceleration; the stand-in does not move the node.</summary>
    public class AccelerationTransformer : Transformer
    {
        public readonly bool Moving;
        public Vector3 Velocity { get; set; }
        public Vector3 Acceleration { get; set; }

        public AccelerationTransformer(bool moving) { Moving = moving; }
    }

    /// <summary>Chases a target from a point inside the spawn volume; the stand-in does not move it.</summary>
    public class ChaseAITransformer : Transformer
    {
        private static readonly Random random = new Random();
        public readonly Node Target;
        public float Speed { get; set; }

        public ChaseAITransformer(Node target, Bounds spawnVolume)
        {
            Target = target;
            Vector3 size = spawnVolume.max - spawnVolume.min;
            current.translate(spawnVolume.min + new Vector3(size.X * (float)random.NextDouble(),
                size.Y * (float)random.NextDouble(), size.Z * (float)random.NextDouble()));
        }
    }

    public abstract class CollisionListener
    {
    }

    public class CollisionDamageControl : CollisionListener
    {
    }

    public class CollisionSticker : CollisionListener
    {
    }

    public class IgnoreCollision : CollisionListener
    {
    }

    public class Bounds : IDisposable
    {
        public Vector3 min, max;

        public void set(Bounds other)
        {
            min = other.min;
            max = other.max;
        }

        public void Dispose()
        {
        }
    }

    public class MeshContainer
    {
        public Mesh Mesh;
        public bool FineGrainCD;
    }

    /// <summary>Loads model files from the media folder beside the engine's assembly.</summary>
    public class XFileManager
    {
        public string MediaFolder = Path.Combine(Path.GetDirectoryName(typeof(XFileManager).Assembly.Location), "media");

        /// <summary>
        /// Reads the file (a missing one is an error). Its frames are not read, since nothing is
        /// rendered, so it adds no child nodes.
        /// </summary>
        public MeshContainer Load(Device device, string file)
        {
            File.ReadAllText(Path.Combine(MediaFolder, file));
            return new MeshContainer();
        }
    }

    public class Node : IDisposable
    {
        public string Name;
        public bool IsReal;
        public bool Collidable = true;
        public bool Renderable = true;
        public Transformer Transformer;
        public MeshContainer MyMeshCont;
        public Bounds Bounds = new Bounds();
        public Node Parent;
        public ArrayList Children = new ArrayList();

        public Node(string name) { Name = name; }

        public void AppendChild(Node child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        /// <summary>Adds to list the nodes of this subtree whose name contains text.</summary>
        public void find(string text, ArrayList list)
        {
            if (Name.Contains(text))
                list.Add(this);
            foreach (Node child in Children)
                child.find(text, list);
        }

        public void setCollidable(bool flag, string text)
        {
            var list = new ArrayList();
            find(text, list);
            foreach (Node node in list)
                node.Collidable = flag;
        }

        public void setRenderable(bool flag, string text)
        {
            var list = new ArrayList();
            find(text, list);
            foreach (Node node in list)
                node.Renderable = flag;
        }

        public void setAllCollidable(bool flag) => setCollidable(flag, "");

        public void AddXFile(Device device, string file, XFileManager manager) => MyMeshCont = manager.Load(device, file);

        public void SetMesh(Device device, string name, Mesh mesh, object materials, object textures, string path) =>
            MyMeshCont = new MeshContainer { Mesh = mesh };

        /// <summary>The node's pose in the world: its transformer's, then its parent's.</summary>
        public Matrix CombinedTransformationMatrix =>
            (Transformer == null ? Matrix.Identity : Transformer.TransformationMatrix) *
            (Parent == null ? Matrix.Identity : Parent.CombinedTransformationMatrix);

        public Vector3 getPosition()
        {
            Matrix m = CombinedTransformationMatrix;
            return new Vector3(m.M41, m.M42, m.M43);
        }

        /// <summary>Takes the node out of the scene graph and drops its mesh.</summary>
        public void Dispose()
        {
            if (Parent != null)
                Parent.Children.Remove(this);
            Parent = null;
            MyMeshCont = null;
        }
    }

    public class DamagableNode : Node
    {
        public int HitPoints;

        public DamagableNode(string name, int hitPoints) : base(name) { HitPoints = hitPoints; }

        public bool isAlive => HitPoints > 0;

        public void Kill() => HitPoints = 0;
    }

    public class DamagingNode : Node
    {
        public int Damage;

        public DamagingNode(string name, int damage) : base(name) { Damage = damage; }
    }

    public class CameraNode : Node
    {
        public CameraNode(string name) : base(name) { }
    }

    public class SceneGraph
    {
        public Node RootNode = new Node("root");
        public XFileManager XFileManager = new XFileManager();

        public void AddNode(Node node) => RootNode.AppendChild(node);
    }
}
