namespace Goblin.Apps
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using Goblin.Engine;
	using Goblin.Engine.Devices;
	using Goblin.Engine.Scene;
	using Goblin.Engine.Utilities;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;
	using Microsoft.Samples.DirectX.UtilityToolkit;
	using P5;

	public class Botica : IApp
	{
		private Engine engine = null;
		private Device device = null;
		//Collision handlers
		private CollisionDamageControl collisionDamageControl = new CollisionDamageControl();
		private CollisionSticker       collisionSticker       = new CollisionSticker();
		private IgnoreCollision        ignoreCollision        = new IgnoreCollision();
		//Shared tracker driver
		private InputDeviceDriver      trackerDriver          = null;
		//Tracked entities in our scene
		private InputDevice_6DOF       cameraTracker          = null;
		//Crossbow
		private Node                   nodeCrossbow           = null;
		private DamagingNode           nodeBolt               = null;
		private Mesh                   meshBolt               = null;
		private Transformer            crossbowXfrmer         = null;
		private InputDevice_6DOF       boltTracker            = null;
		//Firing crossbow
		private bool                   fireBoltOnNextFrame    = false;
		private float                  fireWaitTime           = 0;  //Time remaining until we can fire again
		private const float            FIRING_LAG             = 0.5f;
		//Glove gesture that fires the crossbow
		private const int              FIRE_GESTURE           = 0x00020002;
		//Robots and hero
		private ArrayList              robots                 = new ArrayList();
		private DamagableNode		   hero                   = null;
		private int                    robotCounter           = 0;
		private Bounds                 spawnVolume            = null;
		//Glove
		private P5Glove                glove                  = new P5Glove(0);
		
		/// <summary>
		/// The Constructor
		/// </summary>
		public Botica()
		{
		}

		#region IApp Members
		/// <summary>
		/// Release resources.
		/// </summary>
		public void Dispose()
		{
			engine = null;

			if (hero != null)
			{
				hero.Dispose();
				hero = null;
			}
			if (nodeCrossbow != null)
			{
				nodeCrossbow.Dispose();
				nodeCrossbow = null;
			}
			if (nodeBolt != null)
			{
				nodeBolt.Dispose();
				nodeBolt = null;
			}
			if (meshBolt != null)
			{
				meshBolt.Dispose();
				meshBolt = null;
			}
			// Robot nodes from earlier waves were cleared from the list and are not disposed here.
			if (robots != null)
			{
				foreach(DamagableNode robber in robots)
					robber.Dispose();
				robots.Clear();
				robots = null;
			}
			if (glove != null)
			{
				glove.Dispose();
				glove = null;
			}
			if (spawnVolume != null)
			{
				spawnVolume.Dispose();
				spawnVolume = null;
			}
		}

		/// <summary>
		/// Set the engine
		/// </summary>
		/// <param name="engine">The engine</param>
		public void Init(Engine engine)
		{
			this.engine = engine;
			engine.trackedCameraBtn.Click += new EventHandler(OnUseTrackedCameraClicked);
			engine.keyEvent += new KeyboardCallback(OnKeyEvent);
			engine.dxFirstPersonCamera.SetViewParameters(new Microsoft.DirectX.Vector3(-5, 2, 3), 
				                                         new Microsoft.DirectX.Vector3(-5, 2, 5));
		}

		/// <summary>
		/// Creates the scene graph
		/// </summary>
		/// <param name="theDevice">The device</param>
		public void SceneGraphInit(Device theDevice)
		{
			device = theDevice;

			Node my_nodeLab = new Node("lab");
			my_nodeLab.AddXFile(device, "Lab_gaia_exporter.x",
				engine.sceneGraph.XFileManager);
			my_nodeLab.IsReal = true;
			my_nodeLab.setCollidable(false, "Geom");  //lab geometry
			my_nodeLab.setCollidable(false, "Calib"); //calib target geometry
			my_nodeLab.setRenderable(false, "Geom");  //disable rendering.
			engine.sceneGraph.AddNode(my_nodeLab);


			DamagableNode my_nodeBullseye = new DamagableNode("bullseye", 1);
			my_nodeBullseye.AddXFile(device, "target.x", 
				engine.sceneGraph.XFileManager);
			Transformer my_trfmBullseye = new Transformer();
			my_trfmBullseye.current.translate(-5.3f, 2.0f, 1.2f);
			my_nodeBullseye.Transformer = my_trfmBullseye;
			engine.sceneGraph.AddNode(my_nodeBullseye);


			//Node representing camera
			engine.nodeCamera = new CameraNode("Camera #1");
			engine.sceneGraph.AddNode(engine.nodeCamera);

			// The camera node must already exist, because initCameraTransformer asserts on it and
			// the crossbow's fallback transformer reads its Transformer.
			initCameraTransformer();

			//Create a virtual beam to represent the hero
			float my_fltHeroHeight = 2.0f;
			// The cylinder is built along Z; the X rotation stands it upright, and the half-height
			// shift hangs it below the camera like a body.
			Mesh my_meshHero = Mesh.Cylinder(device, 0.1f, 0.1f, my_fltHeroHeight, 5, 5);
			hero = new DamagableNode("hero", 5);
			hero.SetMesh(device, "", my_meshHero, null, null, "");
			hero.Renderable = false; //don't show him...for now. This would be cool is we wanted to implement a '3rd person perspective'
			Transformer my_trfmHero = new Transformer();
			my_trfmHero.current.translate(0, -my_fltHeroHeight/2, 0);
			my_trfmHero.current.rotateX((float)Math.PI/2.0f);
			hero.Transformer = my_trfmHero;
			engine.nodeCamera.AppendChild(hero);

		
			//Create the crossbow
			loadCrossbow();
		}
		
		/// <summary>
		/// Called after the device has been changed or initialized.
		/// </summary>
		/// <param name="device">The device</param>
		public void SceneGraphInited(Device device)
		{
			//Create a spawn volume inside the spawning volume
			spawnVolume = new Bounds();
			//Use the floor node as the floor bounds for the spawn volume
			ArrayList myAL_Floors = new ArrayList();
			engine.sceneGraph.RootNode.find("Floor", myAL_Floors);
			for(int i = 0;i < myAL_Floors.Count;++i)
			{
				Node my_nodeFloor = (Node)myAL_Floors[i];
				if (my_nodeFloor.MyMeshCont != null)
					my_nodeFloor.MyMeshCont.FineGrainCD = true;
				// The spawn floor is taken only from this one named node. If no node has this
				// name, spawnVolume keeps its default Bounds.
				if (my_nodeFloor.Name == "LabFloor_801") //Want to restrict to the main floor in the lab, not the floor in the stairwell, or an office, or anywhere else.
					spawnVolume.set(my_nodeFloor.Bounds);
			}
			ArrayList myAL_Walls = new ArrayList();
			engine.sceneGraph.RootNode.find("Wall", myAL_Walls);
			for(int i = 0;i < myAL_Walls.Count;++i)
			{
				Node my_nodeWall = (Node)myAL_Walls[i];
				if (my_nodeWall.MyMeshCont != null)
					my_nodeWall.MyMeshCont.FineGrainCD = true;
			}
			ArrayList myAL_Hallways = new ArrayList();
			engine.sceneGraph.RootNode.find("Hallway", myAL_Hallways);
			for(int i = 0;i < myAL_Hallways.Count;++i)
			{
				Node my_nodeHallway = (Node)myAL_Hallways[i];
				if (my_nodeHallway.MyMeshCont != null)
					my_nodeHallway.MyMeshCont.FineGrainCD = true;
			}
			ArrayList myAL_Corridors = new ArrayList();
			engine.sceneGraph.RootNode.find("Corridor", myAL_Corridors);
			for(int i = 0;i < myAL_Corridors.Count;++i)
			{
				Node my_nodeCorridor = (Node)myAL_Corridors[i];
				if (my_nodeCorridor.MyMeshCont != null)
					my_nodeCorridor.MyMeshCont.FineGrainCD = true;
				// Only the top Y of the spawn volume comes from this corridor, which raises the
				// ceiling over the floor's footprint. It must run after the floor set above,
				// because set would overwrite it.
				if (my_nodeCorridor.Name == "S_Corridor_Sep_1001") //Again, restricting to the larger middle corridor.
					spawnVolume.max.Y = my_nodeCorridor.Bounds.max.Y;
			}
			
			//Add some robots
			createRobots();
		}

		/// <summary>
		/// Frame Move
		/// </summary>
		/// <param name="device">The device</param>
		/// <param name="fps">The frames per second</param>
		/// <param name="elapsedTime">The elapsed time</param>
		public void FrameMove(Device device, float fps, float elapsedTime)
		{
			//update the time until we can fire. This is to simulate the time it
			//takes to pull back the crossbow string.
			if (fireWaitTime > 0)
				fireWaitTime -= elapsedTime;
			//Fire the crossbow.
			if (fireBoltOnNextFrame)
			{
				FireBang(device);
				fireWaitTime = Botica.FIRING_LAG;
				fireBoltOnNextFrame = false; 
			}
			if (glove != null && glove.Initialized)
			{	
				glove.Process();
				// The gesture is polled every frame. Holding it refires each time fireWaitTime
				// drops to zero or below, which is every 0.5 seconds.
				if (glove.IsGesture(FIRE_GESTURE))
				{
					if (fireWaitTime <= 0) //Limit how often we can fire.
						fireBoltOnNextFrame = true;
				}
			}
			updateRobots();
		}
		#endregion

		#region SceneGraph Stuff
		/// <summary>
		/// Load the crossbow node. Also creates the bolt mesh but not the bolt node
		/// </summary>
		private void loadCrossbow()
		{
			nodeCrossbow = new Node("weapon");
			nodeCrossbow.AddXFile(device, "crossbow.x", engine.sceneGraph.XFileManager);
			nodeCrossbow.setAllCollidable(false);
			engine.sceneGraph.AddNode(nodeCrossbow);
			initCrossBowTransformer();

			meshBolt = Mesh.Cylinder(device, /*radiusTop*/0.05f, /*radiusBottom*/0.025f, /*length*/0.5f, 10, 10);
			reloadCrossbow();
		}

		/// <summary>
		/// Reload the crossbow's bolt. Call from the outside if you want to use a different
		/// mesh for the bolt.
		/// </summary>
		public void reloadCrossbow()
		{
			System.Diagnostics.Debug.Assert(meshBolt != null); //use loadCrossbow first
			nodeBolt = new DamagingNode("bolt", 1);
			nodeBolt.SetMesh(device, "", meshBolt, null, null, "");
			nodeBolt.Collidable = false; //start out ignoring collisions
			nodeBolt.MyMeshCont.FineGrainCD = true;
			engine.sceneGraph.AddNode(nodeBolt);
			initBoltTransformer();
		}
		#endregion

		#region Robot Stuff
		/// <summary>
		/// Fire the bolt
		/// </summary>
		private void FireBang(Device device)
		{
			// Collision listeners go on the transformer. The sticker and damage handlers only see
			// hits once the bolt becomes collidable here; it is non-collidable while it sits on
			// the crossbow.
			AccelerationTransformer xfrmBolt = new AccelerationTransformer(true);

			nodeBolt.Collidable = true;
			xfrmBolt.AddCollisionListener(collisionSticker);
			xfrmBolt.AddCollisionListener(collisionDamageControl);

			//get the world.direction so we can launch the bolt in 
			//from out End Effector in the Z direction
			Matrix my_mtxEE = nodeBolt.CombinedTransformationMatrix;
			xfrmBolt.current.position = my_mtxEE;
			Vector3 my_vecMotion = new Vector3(0f, 0f, 1f);
			// Clearing the translation row turns this into a rotation-only transform, so +Z maps
			// to a direction and not to a point. For example, a bolt at (3,1,2) facing +Z gives
			// velocity (0,0,10), not a vector toward (3,1,12).
			my_mtxEE.M41 = 0;
			my_mtxEE.M42 = 0;
			my_mtxEE.M43 = 0;
			my_vecMotion.TransformCoordinate(my_mtxEE);
			my_vecMotion.Normalize();
			// Launch speed is 10 units per second along the aim direction.
			my_vecMotion *= 10f;
			xfrmBolt.Velocity = my_vecMotion;

			nodeBolt.Transformer = xfrmBolt;

			// The fired node keeps its own AccelerationTransformer and stays in the scene. A fresh
			// bolt node is created on the crossbow, so nodeBolt always refers to the unfired bolt.
			reloadCrossbow();
		}

		/// <summary>
		/// Create more robots
		/// </summary>
		void createRobots()
		{
			// Each wave is one robot larger than the last: robots.Count is read before the list is
			// cleared, so a wave of 3 is followed by 4. The first call, with an empty list, spawns
			// 1. Old robot nodes are dropped from the list here but are not removed from the scene
			// graph.
			int robots_to_spawn = robots.Count + 1;
			robots.Clear();
			Goblin.Engine.Utilities.MyTrace.Log("Adding " + robots_to_spawn + " robots");
			for(int i = 0;i < robots_to_spawn;++i)
			{
				DamagableNode robber = createRobot(spawnVolume);
				engine.sceneGraph.AddNode(robber);
				robots.Add(robber);
			}
		}

		/// <summary>
		/// Create a robot 
		/// </summary>
		/// <returns>the robot DamagableNode</returns>
		DamagableNode createRobot(Bounds spawnVolume)
		{
			DamagableNode robber = new DamagableNode("robot " + robotCounter++, 1);
			robber.AddXFile(device, "bot_mod.x", engine.sceneGraph.XFileManager);

			ChaseAITransformer ai = new ChaseAITransformer(hero, spawnVolume);
			ai.AddCollisionListener(collisionDamageControl); //get us a damage control to restart after collisions;

			ai.current.scale(0.005f); //make our robot smaller
			ai.Speed = 0.3f;
			robber.Transformer = ai;

			MyTrace.Log("Created robot " + robotCounter);
			return robber;
		}

		/// <summary>
		/// Update time related properties of the robots
		/// </summary>
		private void updateRobots()
		{
			//Create new robots only at the same rate robots die
			int numAlive = 0;
			foreach(DamagableNode robber in robots)
			{
				if (!robber.isAlive)
				{
					// A robot that has been killed still has its ChaseAITransformer, so a failed
					// cast means it has not yet been switched over to falling. Later frames find
					// an AccelerationTransformer and skip this branch.
					AccelerationTransformer fallingDeadRobot = robber.Transformer as AccelerationTransformer;
					if (fallingDeadRobot == null)//It hasn't been killed already
					{
						fallingDeadRobot = new AccelerationTransformer(true);
						// The pose is copied rather than shared, so the robot starts falling from
						// where the chase left it.
						fallingDeadRobot.current = robber.Transformer.current.Copy();
						// Gravity of 9.8 downward. FineGrainCD is turned on next so the falling
						// body collides with the floor mesh, not just its bounds.
						fallingDeadRobot.Acceleration = new Microsoft.DirectX.Vector3(0f, -9.8f, 0f);
						robber.Transformer = fallingDeadRobot;
						robber.MyMeshCont.FineGrainCD = true;
					}
					else if (fallingDeadRobot.Acceleration.Length() == 0 && robber.Collidable) //stationary and hasn't been killed (is this feasible?)
					{
						MyTrace.WriteLine("die");
						robber.Collidable = false;	//This is more to avert performance issues
					}	
				}
				else
					++numAlive;
			}
			// A new wave spawns only once every robot in the list is down, including the case
			// where the list is empty.
			if (numAlive <= 0)
				createRobots();
		}

		/// <summary>
		/// Launch the bolt from the hero at a robot
		/// </summary>
		/// <param name="nodeRobot">The robot the hero hit</param>
		private void hitRobot(DamagableNode nodeRobot)
		{
			AccelerationTransformer xfrmBolt = new AccelerationTransformer(true);

			nodeBolt.Collidable = true;
			xfrmBolt.AddCollisionListener(collisionSticker);
			xfrmBolt.AddCollisionListener(collisionDamageControl);
			
			//start the bolt just above the hero and aim it at the robot
			Xfrm xfrmHitMotion = new Xfrm();
			Matrix xfrmHero = engine.nodeCamera.CombinedTransformationMatrix;
			xfrmHitMotion.rotateY(1);
			xfrmHitMotion.translate(hero.getPosition() + new Microsoft.DirectX.Vector3(0, 1, 0));

			// Aims from one unit above the hero toward the robot's position. If the two coincide,
			// the vector is zero before Normalize.
			Vector3 my_vecMotion = nodeRobot.getPosition() - (hero.getPosition() + new Microsoft.DirectX.Vector3(0, 1, 0));
			my_vecMotion.Normalize();
			my_vecMotion *= 10f;
			
			xfrmBolt.current = xfrmHitMotion;
			xfrmBolt.Velocity = my_vecMotion;

			nodeBolt.Transformer = xfrmBolt;
			reloadCrossbow();

			// The hero stops taking collisions after this call, and nothing in this class turns
			// that back on.
			hero.Collidable = false;
		}
		
		/// <summary>
		/// Get a node representing an alive robot.
		/// </summary>
		/// <returns>An alive robot</returns>
		DamagableNode getAliveRobot()
		{
			DamagableNode robber = null;
			foreach(DamagableNode robbertemp in robots)
			{
				if (robbertemp.isAlive)
				{
					robber = robbertemp;
					break;
				}
			}
			return robber;
		}
		#endregion

		#region Input Handlers
		/// <summary>
		/// Called when tracked camera/not tracked button is clicked
		/// Reinitializes the camera transformer
		/// </summary>
		private void OnUseTrackedCameraClicked(object sender, EventArgs e)
		{
			initCameraTransformer();
		}

		/// <summary>
		/// Called when a key is pressed
		/// </summary>
		private void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp)
		{
			if (isKeyDown)
			{
				switch (key)
				{
					case Keys.K:
						// Picks the first live robot in list order. The bolt is launched before
						// Kill so the robot is still alive when it is targeted.
						DamagableNode robber = getAliveRobot();
						if (robber != null)
						{
							hitRobot(robber);
							robber.Kill();
							MyTrace.WriteLine("KILL!");
						}
						break;
					case Keys.Space:
						if (fireWaitTime <= 0) //Limit how often we can fire.
							fireBoltOnNextFrame = true;
						break;
					case Keys.N:
						// Spawns a wave one larger than the current list, even while robots are
						// still alive.
						createRobots();
						break;
				}
			}
		}

		#endregion

		#region Tracker Stuff
		/// <summary>
		/// Load up the tracker driver
		/// </summary>
		/// <returns>true if it Loaded OK</returns>
		private bool initTrackerDriver()
		{
			if (trackerDriver == null)
			{
				// The driver lookup is cached. After a failure, trackerDriver stays null, so each
				// later call repeats the lookup and logs again.
				trackerDriver = engine.inputMapper["InterSenseDriver"];
				if (trackerDriver == null)
					MyTrace.Log(System.Diagnostics.TraceLevel.Error, "Did not find mapped device named 'InterSenseDriver'");
			}
			return !(trackerDriver == null);
		}

		/// <summary>
		/// Initialize the crossbow transformer.
		/// </summary>
		private void initCrossBowTransformer()
		{
			System.Diagnostics.Debug.Assert(nodeCrossbow != null); //Load the crossbow node first!
			// With a hand tracker the crossbow follows the hand. Without one it is fixed in front
			// of the camera, 1 unit forward and 0.15 down.
			if (initNodeTracker("IS900_HandTracker", ref boltTracker)) 
			{
				System.Diagnostics.Debug.Assert(boltTracker != null);
				crossbowXfrmer = new TrackerTransformer(boltTracker);
				crossbowXfrmer.current.scale(2.5f); 
				crossbowXfrmer.current.rotateX((float)Microsoft.DirectX.Direct3D.Geometry.DegreeToRadian(-90.0f));
				crossbowXfrmer.current.rotateZ((float)Math.PI*3.0f/2.0f); //look out front
				crossbowXfrmer.current.rotateY((float)Math.PI/2.0f); //rotate from the standing up position
			}
			else
			{
				//Combiner transformer calculates the camera node far matrix before the crossbow matrix -- in case of no tracker. 
				//It might be better to timestamp node's far transformation matrices and check for those.
				CombinerTransformer xfrm = new CombinerTransformer(engine.nodeCamera.Transformer);
				xfrm.baseXfrm.scale(2.5f);
				xfrm.baseXfrm.rotateX((float)Microsoft.DirectX.Direct3D.Geometry.DegreeToRadian(-85.0f));
				xfrm.baseXfrm.rotateY((float)Math.PI);
				xfrm.baseXfrm.translate(0.0f, -0.15f, 1.0f);

				crossbowXfrmer = xfrm;
			}
			nodeCrossbow.Transformer = crossbowXfrmer;
		}

		/// <summary>
		/// Initialize the bolt transformer, once the crossbow is loaded and the transformer created.
		/// </summary>
		private void initBoltTransformer()
		{
			System.Diagnostics.Debug.Assert(nodeBolt != null);
			System.Diagnostics.Debug.Assert(crossbowXfrmer != null); //Initialize the crossbow tranformer for this to work!
			// The bolt follows the crossbow at half scale, tilted 5 degrees so it sits in the
			// groove.
			CombinerTransformer xfrm = new CombinerTransformer(crossbowXfrmer);
			xfrm.baseXfrm.scale(0.5f);
			xfrm.baseXfrm.rotateX((float)Microsoft.DirectX.Direct3D.Geometry.DegreeToRadian(-5.0f));
			nodeBolt.Transformer = xfrm;
		}

		/// <summary>
		/// Initialize the transformer for the camera node
		/// </summary>
		private void initCameraTransformer()
		{
			System.Diagnostics.Debug.Assert(engine.nodeCamera != null);
			Transformer xfrm;
			// The tracker lookup is skipped when tracking is off. A tracker found earlier is
			// reused on later button clicks.
			if (engine.useTrackedCamera && initNodeTracker("IS900_HMDTracker", ref cameraTracker)) 
			{
				System.Diagnostics.Debug.Assert(cameraTracker != null);
				xfrm = new TrackerTransformer(cameraTracker);
			}
			else
			{
				xfrm = new DXCameraTransformer(engine.dxFirstPersonCamera);
			}
			engine.nodeCamera.Transformer = xfrm;
		}

		/// <summary>
		/// Initialize a node tracker
		/// </summary>
		/// <param name="name">The name of the tracker to lookup in the mapped devices</param>
		/// <param name="tracker">The tracker object to initialize</param>
		/// <returns>True if it is initialized OK</returns>
		private bool initNodeTracker(string name, ref InputDevice_6DOF tracker)
		{
			// A tracker already set is returned as is, with no second lookup.
			if (tracker == null)
			{
				if (!initTrackerDriver())
					return false;
				System.Diagnostics.Debug.Assert(trackerDriver != null);
				tracker = trackerDriver.GetInputByName(name) as InputDevice_6DOF;
				if (tracker == null)
					MyTrace.Log(System.Diagnostics.TraceLevel.Error, "Did not find mapped input named '" + name + "' (or it is not a 6DOF provider)");
			}
			return !(tracker == null);
		}
		#endregion
	}
}
