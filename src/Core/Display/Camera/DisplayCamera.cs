/*
 * Holds the display camera's state: a current point, rotation, pitch and zoom, seeded from a
 * profile's first allowed values. It also runs a timed move that Update advances each frame by
 * easing between a saved source and goal. Set jumps instantly and drops any move. Move records the
 * source and goal, and Update interpolates until the elapsed time reaches the duration, then snaps
 * to the goal. When debug mode is allowed, Update also toggles it on a D1 press and lets held keys
 * nudge pitch, offset, field of view and aspect ratio. CreateVWP turns the current state into
 * view, world and projection matrices, either isometric or perspective.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.Input;
using BELRIRA.Core.Utilities;
using Microsoft.Xna.Framework.Input;

namespace BELRIRA.Core.Display.Camera
{
    internal class DisplayCamera
    {
        /// <summary>
        /// _Position is the live state; _MoveSource and _MoveGoal are snapshots taken by Move, and
        /// Update blends between them.
        /// </summary>
        DisplayCameraPosition _Position, _MoveSource, _MoveGoal;
        /// <summary>
        /// Elapsed and total time of the current move in seconds; a move is in progress only while
        /// elapsed is below total, so setting both to zero ends it.
        /// </summary>
        float _MoveSeconds, _MoveGoalSeconds;
        DisplayCameraTween _MoveCameraTween;
        /// <summary>
        /// _AllowDebugMode is fixed at construction and gates every path that can turn _IsDebugMode
        /// on.
        /// </summary>
        bool _AllowDebugMode;
        bool _IsDebugMode;

        internal Vector3 LookAt
        {
            get { return _Position.Position; }
        }

        internal Vector3 Position
        {
            get { return _Position.Position; }
            set { _Position.Position = value; }
        }

        internal float Rotation
        {
            get { return _Position.Rotation; }
            set { _Position.Rotation = value; }
        }

        internal float Pitch
        {
            get { return _Position.Pitch; }
            set { _Position.Pitch = value; }
        }

        internal float Zoom
        {
            get { return _Position.Zoom; }
            set { _Position.Zoom = value; }
        }

        // Profile data after this line..
        internal float AspectRatio { get; private set; }

        internal float FieldOfView { get; private set; }

        internal Vector3 TileSize { get; private set; }

        internal Vector3 Offset { get; private set; }

        internal float[] AllowedRotations { get; private set; }

        internal float[] AllowedPitches { get; private set; }

        internal float[] AllowedZooms { get; private set; }

        internal bool IsIsometric { get; private set; }

        // Debugging
        internal bool IsDebugMode
        {
            get { return _IsDebugMode; }
            // Assigning true has no effect unless debug mode was allowed at construction.
            set { _IsDebugMode = _AllowDebugMode && value; }
        }
        
        internal bool IsMoveInProgress
        {
            get { return _MoveSeconds < _MoveGoalSeconds; }
        }

        internal DisplayCamera(DisplayCameraProfile profile, bool allowDebugMode = false)
        {
            FieldOfView = profile.FieldOfView;
            AspectRatio = profile.AspectRatio;
            TileSize = profile.TileSize;
            Offset = profile.Offset;
            AllowedRotations = profile.Rotations ?? null;
            AllowedPitches = profile.Pitches ?? null;
            AllowedZooms = profile.Zooms ?? null;
            IsIsometric = profile.IsIsometric;

            // The camera starts at the origin with the first entry of each allowed list, or
            // rotation 0, pitch 0 and zoom 1 when a list is absent; a present but empty list would
            // fail on index 0.
            _Position = new DisplayCameraPosition(Vector3.Zero,
                AllowedRotations != null ? AllowedRotations[0] : 0.0f,
                AllowedPitches != null ? AllowedPitches[0] : 0.0f,
                AllowedZooms != null ? AllowedZooms[0] : 1.0f);
            _AllowDebugMode = allowDebugMode;
            _IsDebugMode = false;
        }

        /// <summary>
        /// Advances any running move first, then handles debug input; totalSeconds is not read
        /// here.
        /// </summary>
        internal void Update(double totalSeconds, double frameSeconds)
        {
            if (IsMoveInProgress)
            {
                // Example: a 1-second move with 0.4-second frames reaches 0.4 and 0.8 through the
                // tween, then 1.2 passes the goal and the position is set exactly to _MoveGoal
                // rather than interpolated past it.
                _MoveSeconds += (float) frameSeconds;
                if (_MoveSeconds >= _MoveGoalSeconds)
                    _Position = _MoveGoal;
                else
                {
                    float pos;
                    // The tween turns elapsed and total time into the blend factor passed to
                    // Interpolate; any tween value without a case here falls back to linear.
                    switch (_MoveCameraTween)
                    {
                        case DisplayCameraTween.EaseInOut:
                            pos = Tweens.CubicInOut(_MoveSeconds, _MoveGoalSeconds);
                            break;
                        case DisplayCameraTween.EaseOut:
                            pos = Tweens.CubicOut(_MoveSeconds, _MoveGoalSeconds);
                            break;
                        case DisplayCameraTween.EaseIn:
                            pos = Tweens.CubicIn(_MoveSeconds, _MoveGoalSeconds);
                            break;
                        default:
                            pos = Tweens.Linear(_MoveSeconds, _MoveGoalSeconds);
                            break;
                    }

                    _Position = DisplayCameraPosition.Interpolate(_MoveSource, _MoveGoal, pos);
                }
            }

            // Re-masks the flag so a debug state can never outlast the permission.
            _IsDebugMode = _IsDebugMode && _AllowDebugMode;
            if (_AllowDebugMode)
            {
                var input = CoreBusServices.Get<IInput>(true);
                // A D1 press flips debug mode, and parameter editing runs in the same frame it
                // turns on.
                if (input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.D1, true))
                    _IsDebugMode = !_IsDebugMode;
                if (_IsDebugMode)
                    UpdateDebugCameraParameters(input);
            }
        }

        /// <summary>
        /// Runs every frame while debug mode is on, so each held key repeats its step per frame:
        /// 0.05 for pitch, 0.01 per offset axis, 0.1 for field of view and 0.0001 for aspect ratio,
        /// with no limits. Offset, FieldOfView and AspectRatio have private setters, so these edits
        /// are the only way to change them after construction.
        /// </summary>
        internal void UpdateDebugCameraParameters(IInput input)
        {
            // View matrix and pitch
            if (input.IsKeyDown(Keys.T))
                Pitch -= 0.05f;
            if (input.IsKeyDown(Keys.G))
                Pitch += 0.05f;

            // Position offset
            if (input.IsKeyDown(Keys.R))
                Offset = new Vector3(Offset.X, Offset.Y, Offset.Z + 0.01f);
            if (input.IsKeyDown(Keys.F))
                Offset = new Vector3(Offset.X, Offset.Y, Offset.Z - 0.01f);

            // W/S = y-axis
            if (input.IsKeyDown(Keys.W))
                Offset = new Vector3(Offset.X, Offset.Y + 0.01f, Offset.Z);
            if (input.IsKeyDown(Keys.S))
                Offset = new Vector3(Offset.X, Offset.Y - 0.01f, Offset.Z);

            // A/D only move the X offset while Shift is not held.
            if (!input.IsShiftDown)
            {
                if (input.IsKeyDown(Keys.A))
                    Offset = new Vector3(Offset.X + 0.01f, Offset.Y, Offset.Z);
                if (input.IsKeyDown(Keys.D))
                    Offset = new Vector3(Offset.X - 0.01f, Offset.Y, Offset.Z);
            }

            // Projection
            // O/L+
            if (input.IsKeyDown(Keys.O))
                FieldOfView -= 0.1f;
            if (input.IsKeyDown(Keys.L))
                FieldOfView += 0.1f;

            // U/J+
            if (input.IsKeyDown(Keys.U))
                AspectRatio -= 0.0001f;
            if (input.IsKeyDown(Keys.J))
                AspectRatio += 0.0001f;
        }

        /// <summary>
        ///     Moves the camera according to the specified position.
        /// </summary>
        /// <param name="position">Position to put the camera in.</param>
        internal void Set(DisplayCameraPosition position)
        {
            // Zeroing both times makes IsMoveInProgress false, so Update leaves the new position
            // alone and any running move is dropped.
            _MoveSeconds = _MoveGoalSeconds = 0.0f;
            _Position = position;
        }

        internal void Move(DisplayCameraPosition position, float seconds, DisplayCameraTween tween = DisplayCameraTween.None)
        {
            // A move requested while another runs clears the EaseReverse bit from the tween, and
            // the new move starts from wherever the camera is mid-move.
            if (IsMoveInProgress)
            {
                // With new tweening support, the return move is halted when a new move is requested.
                tween &= ~DisplayCameraTween.EaseReverse;
            }

            // Zero or negative durations become an instant Set.
            if (seconds <= 0.0f)
                Set(position);
            else
            {
                _MoveSeconds = 0.0f;
                _MoveGoalSeconds = seconds;
                _MoveCameraTween = tween;
                _MoveSource = _Position;
                _MoveGoal = position;
            }
        }

        /// <summary>
        /// Builds the three matrices from the current rotation, pitch, zoom and position; rotation
        /// and pitch are held in degrees and converted here.
        /// </summary>
        internal void CreateVWP(out Matrix view, out Matrix world, out Matrix projection)
        {
            var rotation = MathHelper.ToRadians(Rotation);
            var pitch = MathHelper.ToRadians(Pitch);

            // Looks from a point just in front of the origin on +Z back toward it with Y up, then
            // rotates about Y by the camera rotation.
            view = Matrix.CreateLookAt(Vector3.UnitZ*0.0001f, Vector3.Zero, Vector3.UnitY)*
                   Matrix.CreateRotationY(rotation);

            // Moving the world by the negated camera position puts the camera's point at the
            // origin that the view looks at.
            world = Matrix.CreateTranslation(new Vector3(-Position.X, -Position.Y, -Position.Z));

            if (IsIsometric)
            {
                // The visible area shrinks as zoom grows: an internal resolution of 1280 by 720 at
                // zoom 2 gives a 640 by 360 isometric area.
                var isometricSize = new Vector2(ResolutionInternal.Current.X, ResolutionInternal.Current.Y) / Zoom;
                projection = Projections.WorldIsometric(isometricSize, 1.0f);
                // Negating M11 mirrors the X axis of the isometric projection.
                projection.M11 = -projection.M11;
            }
            else
            {
                // Perspective uses the profile's field of view in degrees, the global aspect ratio
                // scaled by the profile's factor, a near plane of 9 and a far plane of 1000.
                projection = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(FieldOfView),
                    Projections.AspectRatio * AspectRatio,
                    9f, 1000f);
            }

            // Rotate 0-90 to remove isometric tilt
            var projYonly = Matrix.CreateRotationX(pitch);
            // Overwriting row two and M33 leaves only M32 = -sin(pitch) from the X rotation, so
            // the matrix keeps X and Z and shears Y by Z: at 30 degrees, y becomes y - 0.5z.
            projYonly.M21 = 0.0f;
            projYonly.M22 = 1.0f;
            projYonly.M23 = 0.0f;
            projYonly.M33 = 1.0f;

            // Multiplying on the left applies the shear before the projection.
            projection = projYonly*projection;
        }

        public override string ToString()
        {
            // Produces multi-line status text; the debug section appears only when debug mode is
            // allowed, and shows the offset and key bindings only while it is on.
            return 
                string.Format("Pos=<{0:F3},{1:F3},{2:F3}>\n", Position.X, Position.Y, Position.Z) +
                string.Format("Rot={0:F3} Pitch={1:F3} FOV={2:F3} AR={3:F3}>", Rotation, Pitch, FieldOfView, AspectRatio) +
                (!_AllowDebugMode ? string.Empty : "\n" + (!IsDebugMode ? "Debug: Shift-D1" : 
                    "Debug mode\n" +
                    string.Format("Off=<{0:F3},{1:F3},{2:F3}>\n", Offset.X, Offset.Y, Offset.Z) +
                    "x=A/D  y=R/F  z=W/S  pitch=T/G  fov=O/L"));
        }

        /// <summary>
        /// Maps a facing index to an allowed rotation, returning 0 when there is no list or the
        /// index is at or past its end.
        /// </summary>
        internal float RotationByIndex(int facing)
        {
            if (AllowedRotations == null || facing >= AllowedRotations.Length)
                return 0.0f;
            return AllowedRotations[facing];
        }
    }
}
