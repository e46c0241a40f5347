/*
 * Wraps one physics body of the Farseer engine for a game object, converting between display units
 * and simulation units wherever values cross its public members. The positional constructor or
 * ResetBody creates the body; shapes are then attached by the Add methods, each of which reapplies
 * the stored mass, friction, restitution, collision filter and sensor flag so the new fixture
 * matches the rest of the body. Scale is kept as a running product and applied by rebuilding every
 * fixture, moving existing contacts onto the new fixtures and scaling revolute joint anchors to
 * match. When collision handling is enabled at attach time, fixture callbacks forward to the
 * GameObject stored as the body's UserData, with an ignore set able to reject contacts. A fixed
 * table maps each collision class to the mask of classes it collides with.
 */
using System.Collections.Generic;
using FarseerPhysics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace SyreVel
{
    public class RigidBody
    {
        /// <summary>
        /// Category this body belongs to; together with _hitTo it forms the collision filter that
        /// UpdateHitGroups pushes to the body.
        /// </summary>
        private PhysClass _physClass;
        /// <summary>
        /// Mask of categories this body collides with; the HitTo setter writes it straight to the
        /// body.
        /// </summary>
        private PhysClass _hitTo;
        /// <summary>
        /// Null until the positional constructor, ResetBody or CloneOnto creates it, and null again
        /// after RemoveBody; most members below dereference it without a check, so they need a live
        /// body.
        /// </summary>
        private Body _body;
        private World _physWorld;
        private GameObject _myObject;
        /// <summary>
        /// Objects whose contacts OnCollision rejects; created on the first IgnoreCollisionWith
        /// call, so null means nothing is ignored.
        /// </summary>
        private HashSet<GameObject> _igoreObjectSet;
        /// <summary>
        /// Read only when a fixture is attached or rebuilt, so it must be set before the Add calls;
        /// changing it later neither wires nor unwires fixtures already present.
        /// </summary>
        public bool OnCollisionEnabled;
        
        /// <summary>
        /// Kept in simulation units and unscaled; every place that applies it multiplies it by
        /// Scale first.
        /// </summary>
        private Vector2 _localCenter;
        
        /// <summary>
        /// Cached so the flag can be reapplied after fixtures are attached or rebuilt.
        /// </summary>
        private bool _isSensor;
        /// <summary>
        /// Simulation-unit mass, reapplied after each fixture change because attaching a fixture of
        /// density 1 makes the body recompute its mass.
        /// </summary>
        private float _mass;
        private float _friction;
        private float _restitution;
        public Body PhysBody => _body;
        public bool IsDestroyed { get; private set; }
        /// <summary>
        /// Running product of every factor passed to ChangeScale, starting at One.
        /// </summary>
        public Vector2 Scale { get; private set; }
        public ContactEdge ContactList => _body.ContactList;

        /// <summary>
        /// Leaves the body and the world null; CloneOnto fills both in afterwards.
        /// </summary>
        public RigidBody(GameObject gameObject)
        {
            _myObject = gameObject;
        }

        public RigidBody(Vector2 position, GameObject gameObject) : this(gameObject)
        {
            _physWorld = gameObject.MyLayer.MyLevel.PhysWorld;
            // The GameObject becomes the body's UserData, which the collision callbacks cast back
            // from each fixture's body; the body starts at the display position converted to
            // simulation units, with rotation 0.
            _body = BodyFactory.CreateBody(_physWorld, ConvertUnits.ToSimUnits(position), 0, _myObject);

            _mass = _body.Mass;
            // Defaults applied to every fixture attached later, until Friction or Restitution is
            // set.
            _friction = 1;
            _restitution = 0;
            Scale = Vector2.One;
        }

        /// <summary>
        /// Replaces the body with a fresh one that has no fixtures but keeps the old
        /// simulation-unit position and rotation; with no body yet it starts at the origin with
        /// rotation 0. _physWorld must already be set.
        /// </summary>
        public void ResetBody()
        {
            var r = 0f;
            var pos = Vector2.Zero;
            if (_body != null)
            {
                // Read before RemoveBody, which sets _body to null.
                r = Rotation;
                pos = Position;
                RemoveBody();
            }

            _body = BodyFactory.CreateBody(_physWorld, pos, 0, _myObject);
            _body.Rotation = r;
        }

        /// <summary>
        /// Copies settings and, when present, the body onto another GameObject, then pushes filter,
        /// scale and material values through the setters so the copy's body gets them too.
        /// </summary>
        public RigidBody CloneOnto(GameObject go)
        {
            RigidBody rigidBody = null;
            rigidBody = new RigidBody(go);
            rigidBody._physWorld = _physWorld;
            rigidBody._isSensor = _isSensor;
            rigidBody._localCenter = _localCenter;
            rigidBody.OnCollisionEnabled = OnCollisionEnabled;

            if (_body != null)
            {
                // UserData is repointed to the new object so callbacks on the copy report it, not
                // the source.
                rigidBody._body = _body.DeepClone(null);
                rigidBody._body.UserData = go;
            }
            
            rigidBody.SetPhysClass(PhysClass);
            rigidBody.Scale = Scale;
            // The Mass setter converts to simulation units, so the stored simulation mass is
            // converted back to display units first and the round trip lands on the same value.
            rigidBody.Mass = ConvertUnits.ToDisplayUnits(_mass);
            rigidBody.Friction = _friction;
            rigidBody.Restitution = _restitution;
            // Clears any velocities the copy took from the source body.
            rigidBody.ResetDynamics();

            return rigidBody;
        }

        public PhysClass PhysClass => _physClass;

        public void SetPhysClass(PhysClass physClass)
        {
            // HitTo writes the mask to the body before the category is set; the mask comes from
            // the fixed table in GetHitToByPhysClass.
            HitTo = GetHitToByPhysClass(physClass);
            _physClass = physClass;
            _body.CollisionCategories = _physClass;
        }

        /// <summary>
        /// Same as SetPhysClass, but with a caller-given mask in place of the table lookup.
        /// </summary>
        public void SetCollisionCategories(PhysClass hitTo, PhysClass category)
        {
            HitTo = hitTo;
            _physClass = category;
            _body.CollisionCategories = _physClass;
        }

        /// <summary>
        /// This and the other null-guarded accessors below report a fallback when there is no body
        /// (Static, gravity ignored, gravity scale 1, static, not a bullet, mass 0), and their
        /// setters then do nothing.
        /// </summary>
        internal BodyType BodyType
        {
            get => _body?.BodyType ?? BodyType.Static;
            set { if (_body != null) _body.BodyType = value; }
        }

        public bool FixedRotation
        {
            get => _body.FixedRotation;
            set => _body.FixedRotation = value;
        }

        public float LinearDamping
        {
            get => _body.LinearDamping;
            set => _body.LinearDamping = value;
        }

        public bool IgnoreGravity
        {
            get => _body == null || _body.IgnoreGravity;
            set { if (_body != null) _body.IgnoreGravity = value; }
        }

        public float GravityScale
        {
            get => _body?.GravityScale ?? 1;
            set { if (_body != null) _body.GravityScale = value; }
        }

        /// <summary>
        /// Display units; the setter stores the unscaled value and applies it scaled. Example:
        /// setting (10, 0) with Scale (2, 1) gives the body the simulation equivalent of (20, 0),
        /// so the getter returns (20, 0).
        /// </summary>
        public Vector2 LocalCenter
        {
            get => ConvertUnits.ToDisplayUnits(_body.LocalCenter);
            set
            {
                _localCenter = ConvertUnits.ToSimUnits(value);
                _body.LocalCenter = _localCenter * Scale;
            }
        }

        public Vector2 WorldCenter => ConvertUnits.ToDisplayUnits(_body.WorldCenter);

        public bool IsStatic
        {
            get => _body == null || _body.IsStatic;
            set { if (_body != null) _body.IsStatic = value; }
        }

        public bool IsSensor
        {
            get => _isSensor;
            set
            {
                _isSensor = value;
                if (_body != null)
                    _body.IsSensor = _isSensor;
            }
        }

        /// <summary>
        /// Raw simulation units, unlike WorldPosition and the force methods.
        /// </summary>
        internal Vector2 Velocity
        {
            get => _body.LinearVelocity;
            set => _body.LinearVelocity = value;
        }

        public float AngularVelocity
        {
            get => _body.AngularVelocity;
            set => _body.AngularVelocity = value;
        }
        
        public float AngularDamping
        {
            get => _body.AngularDamping;
            set => _body.AngularDamping = value;
        }
        
        /// <summary>
        /// Same value as AngularVelocity.
        /// </summary>
        internal float RotationSpeed
        {
            get => _body.AngularVelocity;
            set => _body.AngularVelocity = value;
        }

        public bool IsBullet
        {
            get => _body != null && _body.IsBullet;
            set { if (_body != null) _body.IsBullet = value; }
        }

        /// <summary>
        /// Reapplies category and mask through the body-level setters, which reach the fixtures
        /// present, so it runs after every attached fixture.
        /// </summary>
        internal void UpdateHitGroups()
        {
            _body.CollisionCategories = _physClass;
            HitTo = _hitTo;
        }

        public PhysClass HitTo
        {
            get => _hitTo;
            set
            {
                _hitTo = value;
                _body.CollidesWith = _hitTo;
            }
        }

        /// <summary>
        /// Same value as Rotation, in radians.
        /// </summary>
        public float WorldRotation
        {
            get => _body.Rotation;
            set => _body.Rotation = value;
        }

        public bool IsEnabled
        {
            get => _body.Enabled;
            set => _body.Enabled = value;
        }

        public void SetWorldTransform(Vector2 position, float rotation)
        {
            _body.SetTransform(ConvertUnits.ToSimUnits(position), rotation);
        }

        /// <summary>
        /// Stored in simulation units; the getter reads the body's current mass back in display
        /// units.
        /// </summary>
        public float Mass
        {
            set
            {
                if (_body == null)
                    return;

                _mass = ConvertUnits.ToSimUnits(value);
                _body.Mass = _mass;
            }
            get => _body == null ? 0 : ConvertUnits.ToDisplayUnits(_body.Mass);
        }

        public float Friction
        {
            get => _body.Friction;
            set
            {
                _friction = value;
                _body.Friction = _friction;
            }
        }

        public float Restitution
        {
            get => _body.Restitution;
            set
            {
                _restitution = value;
                _body.Restitution = _restitution;
            }
        }

        /// <summary>
        /// Display units; Position below exposes the same body position in raw simulation units.
        /// </summary>
        public Vector2 WorldPosition
        {
            get => ConvertUnits.ToDisplayUnits(_body.Position);
            set
            {
                var valueS = ConvertUnits.ToSimUnits(value);
                _body.Position = valueS;
            }
        }

        public float Rotation
        {
            get => _body.Rotation;
            set => _body.Rotation = value;
        }

        public Vector2 Position
        {
            get => _body.Position;
            set => _body.Position = value;
        }

        /// <summary>
        /// JointList is the body's linked list of joint edges, null when no joint is attached.
        /// </summary>
        public bool HasJoints() => _body.JointList != null;

        /// <summary>
        /// Scans every joint in the world and keeps only revolute joints whose BodyA is this body;
        /// joints where it is BodyB, or of other types, are left out.
        /// </summary>
        public List<Joint> GetJointList()
        {
            var result = new List<Joint>();
            _physWorld.JointList?.ForEach(joint =>
            {
                if (joint.JointType == JointType.Revolute && (joint as RevoluteJoint).BodyA == _body)
                    result.Add(joint);
            });
            return result;
        }

        /// <summary>
        /// Restores body-wide values the new fixture would otherwise lack, and wires the callbacks
        /// only if OnCollisionEnabled is set now.
        /// </summary>
        private void UpdateBodyAfterAddingFixture(Fixture fix)
        {
            _body.Mass = _mass;
            _body.Friction = _friction;
            _body.Restitution = _restitution;
            if (OnCollisionEnabled)
            {
                fix.OnCollision += OnCollision;
                fix.OnSeparation += OnSeparation;
                fix.BeforeCollision += BeforeCollision;
            }

            UpdateHitGroups();
            _body.IsSensor = _isSensor;
        }

        /// <summary>
        /// Size and pivot are display units; the center offset is half the signed size minus the
        /// pivot. Example: width 100, height 40, pivot (0, 0) spans (0, 0) to (100, 40) from the
        /// body origin; pivot (50, 20) centers it; width -100 spans -100 to 0.
        /// </summary>
        public void AddRectangle(float width, float height, float pivotX = 0, float pivotY = 0)
        {
            var fix = FixtureFactory.AttachRectangle(ConvertUnits.ToSimUnits(System.Math.Abs(width)),
                ConvertUnits.ToSimUnits(System.Math.Abs(height)), 1,
                ConvertUnits.ToSimUnits(width/2 - pivotX, height/2 - pivotY), _body);

            UpdateBodyAfterAddingFixture(fix);
        }

        public void AddRectangle(Rectangle rect, float pivotX = 0, float pivotY = 0)
        {
            AddRectangle(rect.Width, rect.Height, pivotX, pivotY);
        }

        /// <summary>
        /// Radius and center offset are display units relative to the body origin; density is 1.
        /// </summary>
        public void AddCircle(float radius, float centerX = 0, float centerY = 0)
        {
            var fix = FixtureFactory.AttachCircle(ConvertUnits.ToSimUnits(radius), 1, _body,
                ConvertUnits.ToSimUnits(centerX, centerY));

            UpdateBodyAfterAddingFixture(fix);
        }

        public void AddEdge(Vector2 startPos, Vector2 endPos)
        {
            var fix = FixtureFactory.AttachEdge(ConvertUnits.ToSimUnits(startPos), ConvertUnits.ToSimUnits(endPos),
                _body);

            UpdateBodyAfterAddingFixture(fix);
        }

        /// <summary>
        /// Walks backwards because each DestroyFixture removes that entry from FixtureList.
        /// </summary>
        public void RemoveFixtures()
        {
            for (var i = _body.FixtureList.Count - 1; i >= 0; i--)
                _body.DestroyFixture(_body.FixtureList[i]);
        }

        /// <summary>
        /// Unlike the other Add methods, takes vertices already in simulation units; counts below 3
        /// or above Settings.MaxPolygonVertices are logged and nothing is attached.
        /// </summary>
        public void AddPolygon(Vertices vertices)
        {
            if (vertices.Count < 3 || vertices.Count > Settings.MaxPolygonVertices)
            {
                GameCore.LogErr("Wrong vertex count ({0} <> [3 - 8]) for phys body of '{1}'", vertices.Count,
                    _myObject.Id);
                return;
            }

            var fix = FixtureFactory.AttachPolygon(vertices, 1, _body);
            // The stored shape may hold fewer vertices than given; this is only logged and the
            // fixture still stays attached.
            var newCount = (fix.Shape as PolygonShape).Vertices.Count;
            if (newCount != vertices.Count)
            {
                _myObject.LogErr("Polygon vertex reduction ({0} to {1}) - probably is not convex.", vertices.Count,
                    newCount);
            }

            UpdateBodyAfterAddingFixture(fix);
        }

        /// <summary>
        /// The array holds x, y pairs in display units, so its length must be even; each point is
        /// transformed by the matrix before conversion to simulation units.
        /// </summary>
        public void AddPolygon(float[] vertexArray, Matrix matrix)
        {
            var vertices = new Vertices();

            for (var i = 0; i < vertexArray.Length; i += 2)
            {
                var v = new Vector2(vertexArray[i], vertexArray[i + 1]);
                // Skips the transform for the identity matrix, since it would leave the point
                // unchanged.
                if (matrix != Matrix.Identity)
                    v = Vector2.Transform(v, matrix);
                vertices.Add(ConvertUnits.ToSimUnits(v));
            }

            AddPolygon(vertices);
        }

        public List<Fixture> GetFixtureList()
        {
            return _body?.FixtureList;
        }

        public Transform GePhysicsTransform()
        {
            if (_body == null) return new Transform();
            _body.GetTransform(out var transform);
            return transform;
        }

        /// <summary>
        /// Rebuilds the point chain of an edge body in world display units: fixture 0 gives its
        /// start and end, later edge fixtures only their end. Example: edges AB and BC give A, B,
        /// C. Non-edge fixtures are skipped; with no body it returns null.
        /// </summary>
        public List<Vector2> GetEdgeVertexList()
        {
            if (_body == null) return null;
            var vertexList = GameCore.Allocator.GetVector2List();
            var transform = GePhysicsTransform();
            var v1 = Vector2.Zero;
            var v2 = Vector2.One;
            var fixtureList = GetFixtureList();
            for (var f = 0; f < fixtureList.Count; f++)
            {
                if (fixtureList[f].Shape is EdgeShape eshape)
                {
                    if (f == 0)
                    {
                        v1 = MathUtils.Mul(ref transform, eshape.Vertex1);
                        vertexList.Add(ConvertUnits.ToDisplayUnits(v1));
                    }

                    v2 = MathUtils.Mul(ref transform, eshape.Vertex2);
                    vertexList.Add(ConvertUnits.ToDisplayUnits(v2));
                }
            }

            return vertexList;
        }

        /// <summary>
        /// Rebuilds the body as a chain of edges between consecutive vertices, keeping position and
        /// rotation; fewer than two vertices attach no edge.
        /// </summary>
        public void BuildEdgeBody(List<Vector2> vertexList)
        {
            ResetBody();
            var vmem = Vector2.Zero;
            var isFirst = true;
            foreach (var vertex in vertexList)
            {
                if (!isFirst)
                    AddEdge(vmem, vertex);
                vmem = vertex;
                isFirst = false;
            }

            // The new edges are unscaled, so Scale is reset to One and the old scale is applied
            // again as a factor.
            var oldScale = Scale;
            Scale = Vector2.One;
            ChangeScale(oldScale);
        }

        /// <summary>
        /// The factor is relative and multiplies into Scale: Scale (2, 2) times (0.5, 1) becomes
        /// (1, 2). A factor of One returns early and leaves every fixture untouched.
        /// </summary>
        public void ChangeScale(Vector2 scaleFactor)
        {
            if (scaleFactor == Vector2.One)
                return;

            Scale *= scaleFactor;
            var oldFixtureList = new List<Fixture>();
            // Taken before the loop because CreateFixture appends to FixtureList, so only the
            // original fixtures are visited.
            var cntFix = _body.FixtureList.Count;
            for (var i = 0; i < cntFix; i++)
            {
                var fix = _body.FixtureList[i];
                var newShape = fix.Shape.Clone();

                if (fix.Shape.ShapeType == ShapeType.Polygon)
                {
                    // A negative factor mirrors the polygon and reverses its winding, so the
                    // vertices are forced back to counter-clockwise order.
                    var scaledVertices = new Vertices((newShape as PolygonShape).Vertices);
                    scaledVertices.Scale(new Vector2(scaleFactor.X, scaleFactor.Y));
                    scaledVertices.ForceCounterClockWise();
                    (newShape as PolygonShape).Vertices = scaledVertices;
                }
                else if (fix.Shape.ShapeType == ShapeType.Circle)
                {
                    (newShape as CircleShape).Position *= scaleFactor;
                    // The center scales on both axes but the radius only by the absolute X factor:
                    // factor (2, 3) turns radius 1 at (1, 1) into radius 2 at (2, 3).
                    var cs = (CircleShape) newShape;
                    cs.Radius *= System.Math.Abs(scaleFactor.X);
                }
                else if (fix.Shape.ShapeType == ShapeType.Edge)
                {
                    (newShape as EdgeShape).Vertex1 *= scaleFactor;
                    (newShape as EdgeShape).Vertex2 *= scaleFactor;
                    // Vertex0 and Vertex3 are the optional neighbor points of an edge in a chain;
                    // they are scaled only when present.
                    if ((newShape as EdgeShape).HasVertex0)
                        (newShape as EdgeShape).Vertex0 *= scaleFactor;
                    if ((newShape as EdgeShape).HasVertex3)
                        (newShape as EdgeShape).Vertex3 *= scaleFactor;
                }
                else
                    continue;

                // The new fixture takes the old filter and its contacts before the old one goes,
                // so ongoing contacts carry over.
                var newFixture = _body.CreateFixture(newShape);
                UpdateFixture(newFixture, fix);

                if (OnCollisionEnabled)
                {
                    newFixture.OnCollision += OnCollision;
                    newFixture.OnSeparation += OnSeparation;
                    newFixture.BeforeCollision += BeforeCollision;
                }

                // Old fixtures are destroyed after the loop so FixtureList is not changed while it
                // is being indexed.
                oldFixtureList.Add(fix);
            }

            // Anchors are scaled before the old fixtures are destroyed.
            ChngeScaleToJoints(scaleFactor);

            foreach (var fix in oldFixtureList)
            {
                // Unsubscribed first so destroying the old fixture raises no separation callback
                // into this object.
                fix.OnSeparation -= OnSeparation;
                _body.DestroyFixture(fix);
            }

            // Replacing fixtures makes the body recompute its values, so the stored mass,
            // material, scaled local center and sensor flag are reapplied.
            _body.Mass = _mass;
            _body.Friction = _friction;
            _body.Restitution = _restitution;
            _body.LocalCenter = _localCenter * Scale;
            _body.IsSensor = _isSensor;
        }

        /// <summary>
        /// Revolute anchors are local to each body, so they scale with the shapes; other joint
        /// types keep their anchors.
        /// </summary>
        private void ChngeScaleToJoints(Vector2 scaleFactor)
        {
            _physWorld.JointList?.ForEach(joint =>
            {
                if (joint.JointType == JointType.Revolute)
                {
                    var joint1 = (RevoluteJoint) joint;
                    if (joint1.BodyA == _body)
                        joint1.LocalAnchorA = joint1.LocalAnchorA * scaleFactor;
                    if (joint1.BodyB == _body)
                        joint1.LocalAnchorB = joint1.LocalAnchorB * scaleFactor;
                }
            });
        }

        /// <summary>
        /// Copies the collision filter, then points every world contact that referenced the old
        /// fixture at the new one.
        /// </summary>
        private void UpdateFixture(Fixture newFixture, Fixture oldFixture)
        {
            newFixture.CollisionCategories = oldFixture.CollisionCategories;
            newFixture.CollisionGroup = oldFixture.CollisionGroup;
            newFixture.CollidesWith = oldFixture.CollidesWith;

            for (var i = _physWorld.ContactManager.ContactList.Count - 1; i >= 0; i--)
            {
                if (_physWorld.ContactManager.ContactList[i].FixtureA == oldFixture)
                    _physWorld.ContactManager.ContactList[i].FixtureA = newFixture;
                if (_physWorld.ContactManager.ContactList[i].FixtureB == oldFixture)
                    _physWorld.ContactManager.ContactList[i].FixtureB = newFixture;
            }
        }

        /// <summary>
        /// Wakes the body and, if asked, also clears its velocities through ResetDynamics.
        /// </summary>
        public void WakeUp(bool resetDynamics)
        {
            _body.Awake = true;
            if (resetDynamics)
                ResetDynamics();
        }

        public void ResetDynamics()
        {
            _body.ResetDynamics();
        }

        public void Sleep()
        {
            _body.Awake = false;
        }

        public bool SleepingAllowed
        {
            get => _body.SleepingAllowed;
            set => _body.SleepingAllowed = value;
        }


        /// <summary>
        /// Runs once: IsDestroyed blocks a second call.
        /// </summary>
        public void Destroy()
        {
            if (IsDestroyed)
                return;

            IsDestroyed = true;
            RemoveBody();
        }

        /// <summary>
        /// Removes the body from the world and drops it; unlike Destroy, IsDestroyed stays false,
        /// so ResetBody can build a new body later.
        /// </summary>
        public void RemoveBody()
        {
            if (_body != null)
            {
                _physWorld.RemoveBody(_body);
                _body = null;
            }
        }

        /// <summary>
        /// The impulse comes in display units and is converted to simulation units before it
        /// reaches the body.
        /// </summary>
        internal void ApplyLinearImpulse(Vector2 forceVector)
        {
            _body.ApplyLinearImpulse(ConvertUnits.ToSimUnits(forceVector));
        }

        public void ApplyLinearImpulse(float forceX, float forceY)
        {
            ApplyLinearImpulse(new Vector2(forceX, forceY));
        }

        public void ApplyForce(Vector2 forceVector)
        {
            _body.ApplyForce(ConvertUnits.ToSimUnits(forceVector));
        }

        public void ApplyForce(float forceX, float forceY)
        {
            ApplyForce(new Vector2(forceX, forceY));
        }

        /// <summary>
        /// The single scalar is converted with the same display-to-simulation factor.
        /// </summary>
        public void ApplyAngularImpulse(float force)
        {
            _body.ApplyAngularImpulse(ConvertUnits.ToSimUnits(force));
        }

        /// <summary>
        /// Takes effect only through OnCollision, so fixtures attached without OnCollisionEnabled
        /// ignore this set.
        /// </summary>
        public void IgnoreCollisionWith(GameObject go)
        {
            if (_igoreObjectSet == null)
                _igoreObjectSet = new HashSet<GameObject>();
            _igoreObjectSet.Add(go);
        }

        public void RestoreCollisionWith(GameObject go)
        {
            if (_igoreObjectSet == null) return;
            if (_igoreObjectSet.Contains(go))
                _igoreObjectSet.Remove(go);
        }

        public void RestoreCollisionWithAll()
        {
            if (_igoreObjectSet != null) _igoreObjectSet.Clear();
        }

        /// <summary>
        /// Only notifies this fixture's object; returning true never blocks the contact.
        /// </summary>
        private bool BeforeCollision(Fixture f1, Fixture f2)
        {
            ((GameObject) f1.Body.UserData).DoBeforeCollision((GameObject) f2.Body.UserData);
            return true;
        }

        /// <summary>
        /// Returning false rejects the contact. Contacts with ignored objects are rejected;
        /// otherwise the object is told only when the other object's PartData.PhysEvent is set and
        /// the contact has a point or involves a sensor, and its answer decides.
        /// </summary>
        private bool OnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            var go2 = (GameObject) f2.Body.UserData;
            if (_igoreObjectSet != null && _igoreObjectSet.Contains(go2))
                return false;
            // The world manifold gives the normal and the contact points in simulation units.
            contact.GetWorldManifold(out var normal, out var points);
            if (go2.PartData.PhysEvent)
                if (contact.Manifold.PointCount >= 1 || f1.IsSensor || f2.IsSensor)
                {
                    var go1 = (GameObject) f1.Body.UserData;
                    // A sensor contact has no manifold points, so the other object's world
                    // position stands in; a solid contact uses the first contact point in display
                    // units.
                    var position = f1.IsSensor ? go2.WorldPosition :
                            f2.IsSensor ? go1.WorldPosition : ConvertUnits.ToDisplayUnits(points[0]);
                    return go1.DoOnCollision(go2, position, normal);
                }

            return true;
        }

        /// <summary>
        /// Forwards the end of a contact to this fixture's object with the other object.
        /// </summary>
        private void OnSeparation(Fixture f1, Fixture f2)
        {
            ((GameObject) f1.Body.UserData).DoOnSeparation((GameObject) f2.Body.UserData);
        }

        /// <summary>
        /// Both bodies must be live, and a joint type without a case creates nothing.
        /// </summary>
        public void AddJoint(JointType jointType, RigidBody rigidBody, Vector2 myLocalAnchor, Vector2 otherLocalAnchor)
        {
            switch (jointType)
            {
                case JointType.Revolute:
                    // CollideConnected false stops the two joined bodies from colliding with each
                    // other. Joint types not listed create nothing. Revolute anchors come relative to
                    // each body in simulation units; weld anchors are world points in display units.
                    JointFactory.CreateRevoluteJoint(_physWorld, _body, rigidBody._body,
                        myLocalAnchor, otherLocalAnchor, false).CollideConnected
                        = false;
                    break;
                // Distance and rope anchors are passed through unconverted, as with the revolute
                // joint.
                case JointType.Distance:
                    JointFactory.CreateDistanceJoint(_physWorld, _body, rigidBody._body, myLocalAnchor,
                        otherLocalAnchor).CollideConnected = false;
                    break;
                case JointType.Weld:
                    JointFactory.CreateWeldJoint(_physWorld, _body, rigidBody._body,
                        ConvertUnits.ToSimUnits(myLocalAnchor), ConvertUnits.ToSimUnits(otherLocalAnchor), true).CollideConnected
                        = false;
                    break;
                case JointType.Rope:
                    JointFactory.CreateRopeJoint(_physWorld, _body, rigidBody._body, myLocalAnchor, otherLocalAnchor)
                        .CollideConnected = false;
                    break;
            }
        }

        /// <summary>
        /// Maps each collision class to a fixed collision mask; classes without an entry get None,
        /// and Ghost takes Ground's category value as its mask.
        /// </summary>
        public static PhysClass GetHitToByPhysClass(PhysClass physClass)
        {
            return physClass switch
            {
                PhysClass.Hero => (PhysClass) 309507208,
                PhysClass.Drone => (PhysClass) 309376184,
                PhysClass.JetPack => (PhysClass) 41071800,
                PhysClass.ShotHero => (PhysClass) 45102136,
                PhysClass.BombHero => (PhysClass) 44053528,
                PhysClass.ElementHero => (PhysClass) 13328,
                PhysClass.HeroSensor => (PhysClass) 48,
                PhysClass.Bonus => (PhysClass) 67108865,
                PhysClass.ShotEnemy => (PhysClass) 69207043,
                PhysClass.MissileEnemy => (PhysClass) 69219395,
                PhysClass.EnemyAir => (PhysClass) 352649542,
                PhysClass.EnemyGround => (PhysClass) 354752323,
                PhysClass.EnemyBack => (PhysClass) 320,
                PhysClass.Ufo => (PhysClass) 2110488,
                PhysClass.Wreck => (PhysClass) 2110472,
                PhysClass.Man => (PhysClass) 337712198,
                PhysClass.Building => (PhysClass) 125567811,
                PhysClass.Ruins => (PhysClass) 2102272,
                PhysClass.Ghost => PhysClass.Ground,
                PhysClass.Ball => (PhysClass) 134222848,
                PhysClass.Decoration => (PhysClass) 103822915,
                PhysClass.DecorationLarge => (PhysClass) 103823171,
                PhysClass.Ground => (PhysClass) 257706987,
                PhysClass.Platform => (PhysClass) 257713003,
                PhysClass.Water => (PhysClass) 106718187,
                PhysClass.Particle => (PhysClass) 35664896,
                PhysClass.MiscEnemy => (PhysClass) 56,
                PhysClass.MiscHero => (PhysClass) 67108867,
                PhysClass.XenoSensor => (PhysClass) 59,
                _ => PhysClass.None
            };
        }
    }
}
