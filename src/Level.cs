/*
 * Runs one play session of the particle game. Settings come from a colon-separated .lvl file, or
 * are fixed for arcade mode. Mouse handlers and per-frame update methods then move each particle
 * through states such as FREE, PLAYER_CONTROLLED, PARTICLE_CONTROLLED, GROWING_NUCLEUS,
 * DECAYING_NUCEUS, ARRIVING and DEAD. Touching particles are grouped into Combo objects in the
 * combos list, and each particle's ComboID is the index of its combo there. CompleteCombo scores
 * combos and sends them to the core, while RemoveCombo sends a mismatched combo decaying. Fields
 * such as cascading, frozenTime, cascadeMultiplier and mouseLoc carry state from one call to the
 * next, and Draw renders the scene and score HUD.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Direct3D = Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	public partial class Level
	{

		/// <summary>
		/// Palette for new particles. AddRandomParticle picks only from the first numColors
		/// entries, so numColors must not exceed the 7 colors listed or the index runs past the
		/// array.
		/// </summary>
		private static readonly System.Drawing.Color[] particleColors = { Color.RoyalBlue, Color.LawnGreen, Color.Yellow, Color.DeepPink, Color.Cyan, Color.Orange, Color.WhiteSmoke };

        /// <summary>
        /// Level number read from the file name; 0 in arcade mode, where the HUD shows "Arcade"
        /// instead of the number.
        /// </summary>
        private int levelID;
        private int xMax = 0;
        private int yMax = 0;
        private Matrix view;
        private Matrix projection;
        private Particle[]  particles;
        private int numColors;
        /// <summary>
        /// Margin used twice: a particle is absorbed once its distance from the origin is at most
        /// coreRadius minus this, and an arriving particle lands once it is within this distance of
        /// its orbit point.
        /// </summary>
        private float particleRadius = 10;
        private int particleRPM;
        private bool isParticleSelected = false;
        /// <summary>
        /// -1 means no particle is held; it is set together with isParticleSelected, and both are
        /// cleared on mouse-up or when a held combo is removed as decaying.
        /// </summary>
        private int selectedParticleID = -1;
        private Orbit[] orbits;
        private int numOrbits;
        private int maxParticlesPerOrbit;
        /// <summary>
        /// Per-orbit particle counts, filled to maxParticlesPerOrbit for every active orbit when
        /// the level is built.
        /// </summary>
        private int[] curParticlesOnOrbit;
        private int curParticlesTotal;
        private float newParticleTime = 0;
        /// <summary>
        /// Holds particle indexes (boxed ints) into particles; AddRandomParticle always reuses the
        /// entry at the front, so the list must be non-empty when it is called.
        /// </summary>
        private ArrayList deadParticles = new ArrayList();
        private Core core;
        /// <summary>
        /// Absorption threshold for growing and decaying particles; with coreRadius 50 and
        /// particleRadius 10 a particle is absorbed at distance 40 or less.
        /// </summary>
        private float coreRadius;
        private int coreDecayRate;
        private float decayTime = 0;
        /// <summary>
        /// Speed in units per second at which growing and decaying particles move toward the
        /// origin; arriving particles move at three times this speed.
        /// </summary>
        private float growVelocity;
        private bool innerCoreOnly;
        private SoundEngine sounds = null;
        private bool playEndLevelSound = true;
        private bool playTimeOutSound = true;

        //Timer items
        private float maxTime = 0;
        /// <summary>
        /// Formatted by Draw and TimeRemaining; in level mode Draw strips its first four characters
        /// before display.
        /// </summary>
        private TimeSpan timeLeft;
		private float elapsedTime = 0;

        //for frozen screen
        private float frozenTime = 0;
        /// <summary>
        /// Seconds that free particles stop moving after a same-colored contact;
        /// UpdateFreeParticles sets frozenTime to this and counts it down.
        /// </summary>
        private float maxFrozenTime = 0;

        //Cascade vars
        private bool cascading = false;
        /// <summary>
        /// cascading is recomputed on every UpdateGrowingParticles call and is true while at least
        /// one particle is still travelling to the core; new combos formed meanwhile are flagged
        /// PartOfCascade. showCascadeText allows one "Cascade!" label per completed combo.
        /// </summary>
        private bool showCascadeText = false;
        /// <summary>
        /// Multiplier for cascade scoring. CompleteCombo raises it before applying it, so the first
        /// cascade doubles points, and UpdateGrowingParticles resets it to 1 when a particle
        /// reaches the core outside a cascade.
        /// </summary>
        private int cascadeMultiplier = 1;

        //Combo variables
        private bool isGameOver = false;
        private bool isGameWon = false;
        /// <summary>
        /// Seven goals: [0] total points, [1] combos, [2] clusters, [3] particles needed for a
        /// combo to count as a cluster, [4] chains, [5] best single combo score, [6] cascades. A
        /// zero goal is always met, and Draw shows no HUD row for a zero goal.
        /// </summary>
        private long[] levelGoals;
        private long totalPoints = 0;
        /// <summary>
        /// Best single completed combo score, checked against levelGoals[5].
        /// </summary>
        private long comboPoints = 0;
        private int numberOfCombos = 0;
        private int numberOfClusters = 0;
        private int numberOfChains = 0;
        private int numberOfCascades = 0;
        /// <summary>
        /// Live preview of the score the combos in progress would earn; it is computed only when
        /// levelGoals[5] &gt; 0 and is reset by RemoveCombo.
        /// </summary>
        private long curComboPoints = 0;
        private string textGoal;
        /// <summary>
        /// Combo objects in progress. A particle's ComboID indexes this list, so removals must
        /// renumber later entries, which RemoveCombo does; CompleteCombo empties the list.
        /// </summary>
        private ArrayList combos;
        /// <summary>
        /// Floating score labels drawn by Draw; ShiftComboText reads their RectY so that new labels
        /// stack and do not overlap.
        /// </summary>
        private ArrayList comboText;
        /// <summary>
        /// Last pointer position. It also anchors new score labels, and ShiftComboText and the
        /// cascade label move it upward, so it can differ from the real cursor until the next mouse
        /// event.
        /// </summary>
        private System.Drawing.Point mouseLoc;
        private Direct3D.Font comboFont = null;
        private Direct3D.Sprite textSprite = null;
        private Direct3D.Font gameFont = null;
        private Direct3D.Texture scoreBackgroundTextureLeft = null;
        private Direct3D.Texture scoreBackgroundTextureRight = null;
        private Direct3D.Texture levelNumBackgroundTexture = null;
        private Vector3 scoreTextureCenter;
        private Vector3 scoreTexturePositionLeft;
        private Vector3 scoreTexturePositionRight;
        private Vector3 levelNumTextureCenter;
        private Vector3 levelNumTexturePosition;
        /// <summary>
        /// In arcade mode there is no time limit, GameWon always returns false, and the HUD shows
        /// "--:--" and "Arcade".
        /// </summary>
        private bool ArcadeModeOn = false;
        private long scoreDelta = 0;
        private ArrayList sparks;

        //Tutorial vars
        private long changeOrbits = 0;
        private long changeMaxPart = 0;
        private long changeRPM = 0;
        private long changeDecay = 0;
        private long changeInner = 0;
        private long changeColors = 0;
        private float soundtrackTime = 120;
        private float repeatCoreMessage = 0;
        private Tip tip = null;

        /// <summary>
        /// Builds a numbered level from Level&lt;n&gt;.lvl in the media folder. The file has ten
        /// lines in fixed order: orbits, particles per orbit, RPM, time limit, decay rate,
        /// inner-core flag, grow velocity, color count, goals and goal text. A short file or a bad
        /// number throws while the file is being read.
        /// </summary>
        public Level(int level, Direct3D.Device device, Matrix view, Matrix projection, SoundEngine sounds)
        {

            levelID = level;
            this.view = view;
            this.projection = projection;
            this.sounds = sounds;

            //load level resources
            StreamReader levelReader = new StreamReader(GameEngine.MediaPath + @"Level" + level + @".lvl");

            string[] tokens;

            // Every line is "label:value"; only the text after the first colon is used, and the
            // label itself is never checked, so line order is what matters.
            tokens = levelReader.ReadLine().Split(':');
            numOrbits = Convert.ToInt32(tokens[1]);

            tokens = levelReader.ReadLine().Split(':');
            maxParticlesPerOrbit = Convert.ToInt32(tokens[1]);
            tokens = levelReader.ReadLine().Split(':'); 
            particleRPM = Convert.ToInt32(tokens[1]);

            tokens = levelReader.ReadLine().Split(':');
            maxTime = Convert.ToSingle(tokens[1]);

            tokens = levelReader.ReadLine().Split(':');
            coreDecayRate = Convert.ToInt32(tokens[1]);
            // The decay countdown starts at the full decay rate read from the file.
            decayTime = coreDecayRate;

            tokens = levelReader.ReadLine().Split(':');
            innerCoreOnly = Convert.ToBoolean(tokens[1]);

            tokens = levelReader.ReadLine().Split(':');
            growVelocity = Convert.ToSingle(tokens[1]);

            tokens = levelReader.ReadLine().Split(':');
            numColors = Convert.ToInt32(tokens[1]);

            tokens = levelReader.ReadLine().Split(':');
            // The goals line holds a label and then seven colon-separated values, stored in the
            // index order listed at levelGoals.
            levelGoals = new long[7];
            levelGoals[0] = Convert.ToInt64(tokens[1]);
            levelGoals[1] = Convert.ToInt64(tokens[2]);
            levelGoals[2] = Convert.ToInt64(tokens[3]);
            levelGoals[3] = Convert.ToInt64(tokens[4]);
            levelGoals[4] = Convert.ToInt64(tokens[5]);
            levelGoals[5] = Convert.ToInt64(tokens[6]);
            levelGoals[6] = Convert.ToInt64(tokens[7]);

            tokens = levelReader.ReadLine().Split(':');
            // Only the text up to the next colon is kept, so goal text cannot contain a colon.
            textGoal = tokens[1];

            levelReader.Close();

            // Only levels 1, 2, 3, 4, 9 and 11 get a tip; for any other level tip stays null and
            // Draw skips it.
            switch (level)
            {
                case 1:
                    tip = new Tip("Get a Combo by smashing same-colored particles together!", device);
                    break;
                case 2:
                    tip = new Tip("Get a Cluster by smashing 3 or more particles together!", device);
                    break;
                case 3:
                    tip = new Tip(@"2 separate groups of particles in the same combo will make a Chain!", device);
                    break;
                case 4:
                    tip = new Tip("Start a combo before the previous one reaches the nucleus to begin a Cascade!", device);
                    break;
                case 9:
                    tip = new Tip("Each chain multiplies your combo score x2!", device);
                    break;
                case 11:
                    tip = new Tip("Cascades are cumulative.  Keep them going for big points!", device);
                    break;
            }

            //initialize my lists and arrays
            particles = new Particle[numOrbits * maxParticlesPerOrbit];
            orbits = new Orbit[numOrbits];

            InitializeLevel(device);

            curParticlesOnOrbit = new int[numOrbits];

            // Every orbit starts full.
            for (int i = 0; i < numOrbits; i++)
            {
                curParticlesOnOrbit[i] = maxParticlesPerOrbit;
            }
            

        }

        //Constructor for Arcade mode
        public Level(Direct3D.Device device, Matrix view, Matrix projection, SoundEngine sounds)
        {
            levelID = 0;
            ArcadeModeOn = true;
            this.view = view;
            this.projection = projection;
            this.sounds = sounds;

            //We should already have done some validation, so we're just going to use these values
            numOrbits = 2;
            maxParticlesPerOrbit = 3;
            particleRPM = 3;
            maxTime = 0;
            coreDecayRate = 10;
            decayTime = coreDecayRate;
            innerCoreOnly = false;
            growVelocity = 50;
            numColors = 2;
            levelGoals = new long[7];
            levelGoals[0] = 0;
            levelGoals[1] = 0;
            levelGoals[2] = 0;
            levelGoals[3] = 0;
            levelGoals[4] = 0;
            levelGoals[5] = 0;
            levelGoals[6] = 0;
            textGoal = "Get the high score!";

            //initialize my lists and arrays
            particles = new Particle[25];
            orbits = new Orbit[5];

            InitializeLevel(device);

            curParticlesOnOrbit = new int[5];

            // Slots for orbits beyond the active ones start empty, and only the first numOrbits
            // slots are filled.
            for (int i = 0; i < 5; i++)
            {
                curParticlesOnOrbit[i] = 0;
            }

            for (int k = 0; k < numOrbits; k++)
            {
                curParticlesOnOrbit[k] = maxParticlesPerOrbit;
            }


        }

        /// <summary>
        /// The finalizer runs the same cleanup as an explicit Dispose call.
        /// </summary>
        ~Level()
        {
            Dispose();
        }

        /// <summary>
        /// Releases the sprite, textures and fonts. Each field is set to null after disposal, so a
        /// second call, such as from the finalizer after an explicit Dispose, skips what is already
        /// freed.
        /// </summary>
        public void Dispose()
        {

            if (textSprite != null)
            {
                textSprite.Dispose();
                textSprite = null;
            }
            if (scoreBackgroundTextureLeft != null)
            {
                scoreBackgroundTextureLeft.Dispose();
                scoreBackgroundTextureLeft = null;
            }
            if (scoreBackgroundTextureRight != null)
            {
                scoreBackgroundTextureRight.Dispose();
                scoreBackgroundTextureRight = null;
            }
            if (levelNumBackgroundTexture != null)
            {
                levelNumBackgroundTexture.Dispose();
                levelNumBackgroundTexture = null;
            }
            if (comboFont != null)
            {
                comboFont.Dispose();
                comboFont = null;
            }
            if (gameFont != null)
            {
                gameFont.Dispose();
                gameFont = null;
            }
        }

        private void OnResetDevice(object sender, DeviceEventArgs e)
        {

        }

        private void OnLostDevice(object sender, System.EventArgs e)
        {

        }

        private void OnDestroyDevice(object sender, System.EventArgs e)
        {
            
        }

        /// <summary>
        /// Casts a pick ray from a click and makes the first FREE particle it hits the held
        /// particle. That particle starts a combo, and its orbit is marked CONTROLLED.
        /// </summary>
        public void OnMouseClick(int x, int y, Direct3D.Device device, Matrix world)
        {

            mouseLoc.X = x;
            mouseLoc.Y = y;
            
            //start converting screen to world pos
            Vector3 screen = new Vector3();
            
            // Get the-projection space vector
			screen.X = (( ( 2.0f * x ) / device.Viewport.Width ) - 1) / projection.M11;
			screen.Y = -(( ( 2.0f * y ) / device.Viewport.Height ) - 1) / projection.M22;
			screen.Z = 1.0f;


			Vector3 v = new Vector3();
			// The inverse view matrix maps view space to world space: its upper 3×3 rotates the
			// direction, and its fourth row is the camera position used as the ray origin.
			Matrix m = Matrix.Invert( view );

			// Transform the screen space Pick ray into 3D space
			v.X  = screen.X*m.M11 + screen.Y*m.M21 + screen.Z*m.M31;
			v.Y  = screen.X*m.M12 + screen.Y*m.M22 + screen.Z*m.M32;
			v.Z  = screen.X*m.M13 + screen.Y*m.M23 + screen.Z*m.M33;
            v.Normalize();

            Vector3 rayPos = new Vector3();
			rayPos.X = m.M41;
			rayPos.Y = m.M42;
			rayPos.Z = m.M43;
            rayPos.Add(Vector3.Multiply(v,1.0f));

            // Only FREE particles can be picked. After the first hit, i is set to the loop bound
            // so that no later particle is also selected.
            for (int i = 0; i < numOrbits * maxParticlesPerOrbit; i++)
            {
                if (particles[i] != null && particles[i].ParticleState == ParticleStates.FREE && particles[i].Pick(world, rayPos, v))
                {
                    //got our man, let's go
                    isParticleSelected = true;
                    selectedParticleID = i;
                    particles[i].ParticleState = ParticleStates.PLAYER_CONTROLLED;
                    orbits[particles[i].OrbitID].OrbitState = OrbitStates.CONTROLLED;
                    // The held particle is the main particle of a new combo. Its ComboID of 0 is
                    // used later as an index into combos by OnMouseDrag and RemoveCombo.
                    Combo newCombo = new Combo(0, selectedParticleID);
                    combos.Add(newCombo);
                    particles[selectedParticleID].ComboID = 0;
                    i = numOrbits * maxParticlesPerOrbit;
                }
            }
        }

        /// <summary>
        /// Moves the held particle to the pointer, deforms its orbit to pass through it, and
        /// repositions every combo member and every free particle on an affected orbit.
        /// </summary>
        public void OnMouseDrag(int x, int y, Direct3D.Device device, Matrix world)
        {
            mouseLoc.X = x;
            mouseLoc.Y = y;

            if (isParticleSelected && selectedParticleID != -1)
            {
                //start converting screen to world pos
                Vector3 screen = new Vector3();

                // Get the-projection space vector
                screen.X = -((((float)(2 * x)) / device.Viewport.Width) - 1) / projection.M11;
                screen.Y = (((float)(2 * y) / device.Viewport.Height) - 1) / projection.M22;
                screen.Z = 1.0f;

                Vector3 v1 = new Vector3();
                Matrix m = Matrix.Invert(view);

                // Transform the screen space Pick ray into 3D space
                v1.X = screen.X * m.M11 + screen.Y * m.M21 + screen.Z * m.M31;
                v1.Y = screen.X * m.M12 + screen.Y * m.M22 + screen.Z * m.M32;
                v1.Z = 0;

                Vector3 pos = Vector3.Multiply(v1, -600f);

                //check to see if it's on screen
                float maxDistance = (float)orbits[particles[selectedParticleID].OrbitID].MaxSize;

                // When the held particle is on an outer orbit and its combo contains particles
                // from inner orbits, the cap shrinks to the smallest MaxSize among those inner
                // orbits, so the held group cannot be pulled past them.
                if (particles[selectedParticleID].OrbitID > 0)
                {
                    //Go through your children
                    Combo heldCombo = (Combo)combos[particles[selectedParticleID].ComboID];
                    if (heldCombo.ComboSize > 1)
                    {

                        foreach (int w in heldCombo.ComboList)
                        {
                            if (particles[w].OrbitID < particles[selectedParticleID].OrbitID && maxDistance > orbits[particles[w].OrbitID].MaxSize)
                            {
                                maxDistance = (float)orbits[particles[w].OrbitID].MaxSize;
                            }
                        }
                    }
                }

                // For example, a length of 300 with a cap of 200 is rescaled to length 200 in the
                // same direction, and a length of 3 is pushed out to 5.
                if (pos.Length() > maxDistance)
                {
                    pos.Normalize();
                    pos.Scale(maxDistance);
                }
                else
                {
                    if (pos.Length() < 5)
                    {
                        //can't be inside the nucleus
                        pos.Normalize();
                        pos.Scale(5);
                    }
                }

                particles[selectedParticleID].Position = pos;

                // The held particle's orbit is updated first and marked changed, so the combo loop
                // below does not update it a second time.
                orbits[particles[selectedParticleID].OrbitID].UpdateEllipse(particles[selectedParticleID].Position);

                //Now loop through the combo
                bool[] orbitChanged = new bool[numOrbits];

                for (int j = 0; j < numOrbits; j++)
                {
                    orbitChanged[j] = false;
                }

                orbitChanged[particles[selectedParticleID].OrbitID] = true;

                // For each combo, the main particle (unless it is the held one) is snapped onto
                // its orbit. Each member orbit is then updated once, and every member follows its
                // main particle's position.
                foreach (Combo cur in combos)
                {
                    if (cur.MainParticle != selectedParticleID)
                    {
                        particles[cur.MainParticle].MoveToNewOrbit(orbits[particles[cur.MainParticle].OrbitID].OrbitMesh);
                    }
                    int[] indexes = cur.GetComboArray();
                    
                    foreach (int i in indexes)
                    {
                        if (!orbitChanged[particles[i].OrbitID])
                        {
                            orbits[particles[i].OrbitID].UpdateEllipse(particles[i].Position);
                            orbitChanged[particles[i].OrbitID] = true;
                        }
                        particles[i].UpdateControlledParticle(particles[cur.MainParticle].Position);
                    }

                }
                
                // Free particles on any orbit that changed shape are snapped onto the new curve.
                foreach (Particle p in particles)
                {
                    if (p != null && p.ParticleID != selectedParticleID && orbitChanged[p.OrbitID] && p.ParticleState == ParticleStates.FREE)
                    {
                        p.MoveToNewOrbit(orbits[p.OrbitID].OrbitMesh);
                    }
                }

            }

        }

        /// <summary>
        /// Releases the held particle. Its orbit starts returning to normal, and all combos are
        /// completed toward the core, which also clears combos.
        /// </summary>
        public void OnMouseUp(int x, int y, Direct3D.Device dev)
        {
            mouseLoc.X = x;
            mouseLoc.Y = y;

            if (isParticleSelected && selectedParticleID > -1)
            {
                orbits[particles[selectedParticleID].OrbitID].OrbitState = OrbitStates.RETURNING_TO_NORMAL;
                particles[selectedParticleID].ParticleState = ParticleStates.FREE;

                CompleteCombo(ParticleStates.GROWING_NUCLEUS, dev);

                isParticleSelected = false;
                selectedParticleID = -1;
            }

        }

        /// <summary>
        /// Maps a screen point to the z = 0 plane with the same signs and -600 scale as
        /// OnMouseDrag; the returned vector always has Z = 0.
        /// </summary>
        public Vector3 GetWorldPosition(int x, int y, Direct3D.Device device)
        {
            Vector3 screen = new Vector3();

            screen.X = -((((float)(2 * x)) / device.Viewport.Width) - 1) / projection.M11;
            screen.Y = (((float)(2 * y) / device.Viewport.Height) - 1) / projection.M22;
            screen.Z = 1.0f;
            
            Vector3 v = new Vector3();
            Matrix m = Matrix.Invert(view);

            // Transform the screen space Pick ray into 3D space
            v.X = screen.X * m.M11 + screen.Y * m.M21 + screen.Z * m.M31;
            v.Y = screen.X * m.M12 + screen.Y * m.M22 + screen.Z * m.M32;
            v.Z = 0;
            v.Multiply(-600f);

            return v;

        }

        /// <summary>
        /// Re-places every combo's main particle on its orbit (except the held one) and moves each
        /// member relative to it, without reshaping orbits as OnMouseDrag does.
        /// </summary>
        public void UpdateControlledParticles()
        {
            foreach (Combo c in combos)
            {
                if (c.MainParticle != selectedParticleID)
                {
                    particles[c.MainParticle].MoveToNewOrbit(orbits[particles[c.MainParticle].OrbitID].OrbitMesh);
                }
                ArrayList temp = c.ComboList;
                for (int i = 0; i < temp.Count; i++)
                {
                    particles[(int)temp[i]].UpdateControlledParticle(particles[c.MainParticle].Position);
                }
            }
        }

        /// <summary>
        /// Advances free particles and resolves collisions. A FREE particle that touches another
        /// live particle either starts a new combo or joins an existing one. Color decides the
        /// outcome: a mismatch sends the combo decaying, and a match earns chain or cluster
        /// feedback.
        /// </summary>
        public void UpdateFreeParticles(float time, Direct3D.Device dev)
        {
            // The freeze counts down once a frame.
            if (frozenTime > 0)
            {
                frozenTime -= time;
            }
            //Go through each particle
            foreach (Particle p in particles)
            {
                if (p != null && p.ParticleState == ParticleStates.FREE)
                {
                    // The collision loop stops at the first hit, so after the loop cont is true
                    // only if this particle collided with something this frame.
                    bool cont = false;

                    for (int j = 0; j < numOrbits * maxParticlesPerOrbit; j++)
                    {
                        Particle pTemp = particles[j];
                        // Particles heading to the core, arriving, or dead are ignored as
                        // collision partners.
                        if (pTemp != null && pTemp.ParticleID != p.ParticleID &&
                            pTemp.ParticleState != ParticleStates.GROWING_NUCLEUS &&
                            pTemp.ParticleState != ParticleStates.DECAYING_NUCEUS &&
                            pTemp.ParticleState != ParticleStates.DEAD &&
                            pTemp.ParticleState != ParticleStates.ARRIVING)
                        {
                            cont = p.CollisionTestAndUpdate(pTemp.Position);

                            if (cont && pTemp.ParticleState == ParticleStates.FREE)
                            {
                                //Create a combo and move on
                                pTemp.ComboID = p.ComboID = combos.Count;
                                pTemp.ParticleState = ParticleStates.PARTICLE_CONTROLLED;
                                Combo c = new Combo(combos.Count + 1, pTemp.ParticleID);
                                c.AddParticle(p.ParticleID);

                                if (cascading)
                                {
                                    c.PartOfCascade = true;
                                }

                                combos.Add(c);

                                j = numOrbits * maxParticlesPerOrbit;
                                //if they're of the same color, leave them be for now
                                if (p.GetColor != pTemp.GetColor)
                                {
                                    sounds.Bang();

                                    frozenTime = 0;
                                    cascading = false;

                                    RemoveCombo(ParticleStates.DECAYING_NUCEUS, dev, p.ComboID);
                                }
                                else
                                {
                                    //Play chain sound and update current Combo Points
                                    if (!isParticleSelected)
                                    {
                                        //Player just let go of the screen don't wait and see the clink
                                        sounds.Clink();
                                        CompleteCombo(ParticleStates.GROWING_NUCLEUS, dev);
                                    }
                                    else
                                    {
                                        if (combos.Count > 0)
                                        {
                                            frozenTime = maxFrozenTime;
                                            sounds.Clink();

                                            ShiftComboText();

                                            // The label number is one more than combos.Count after
                                            // the Add. For example, a held combo plus this new one
                                            // gives Count 2 and the label "x3 Chain".
                                            ComboText cm = new ComboText(p.GetColor, mouseLoc, "x" + Convert.ToString(combos.Count + 1) + " Chain");
                                            comboText.Add(cm);

                                            if (cascading && showCascadeText)
                                            {
                                                // The cascade label is placed 25 pixels above the
                                                // chain label, and it is shown at most once until
                                                // the next CompleteCombo sets showCascadeText again.
                                                mouseLoc.Y -= 25;
                                                cm = new ComboText(p.GetColor, mouseLoc, "Cascade!");
                                                comboText.Add(cm);
                                                showCascadeText = false;
                                            }

                                            // The live combo preview is computed only on levels
                                            // that have a best-combo goal, which is also when Draw
                                            // shows it.
                                            if (levelGoals[5] > 0)
                                            {
                                                SetCurrentComboScore();
                                            }
                                        }
                                    }
                                    
                                }
                            }
                            else
                            {
                                // The other particle is already part of a combo, so this particle
                                // joins that combo.
                                if (cont)
                                {
                                    Combo temp = null;
                                    // A ComboID past the end of combos means the partner has no
                                    // combo in the list, so a new combo is created with the
                                    // partner as its main particle.
                                    if (pTemp.ComboID > combos.Count - 1)
                                    {
                                        temp = new Combo(combos.Count, pTemp.ParticleID);
                                        pTemp.ComboID = combos.Count;
                                        combos.Add(temp);
                                    }
                                    else
                                    {
                                        temp = (Combo)combos[pTemp.ComboID];
                                    }

                                    p.ComboID = pTemp.ComboID;
                                    // The offset is stored from this particle to the main particle
                                    // so that it can follow the main particle later.
                                    p.ComboPosition = particles[temp.MainParticle].Position - p.Position;
                                    temp.AddParticle(p.ParticleID);

                                    if (cascading)
                                    {
                                        temp.PartOfCascade = true;
                                    }

                                    // The combo is written back at the partner's index, which is
                                    // where it lives in the list.
                                    combos[pTemp.ComboID] = temp;

                                    j = numOrbits * maxParticlesPerOrbit;
                                    if (p.GetColor != pTemp.GetColor)
                                    {
                                        sounds.Bang();

                                        frozenTime = 0;
                                        cascading = false;
                                        RemoveCombo(ParticleStates.DECAYING_NUCEUS, dev, p.ComboID);
                                    }
                                    else
                                    {
                                        //Play chain sound and update current Combo Points
                                        sounds.Clink();
                                        frozenTime = maxFrozenTime;

                                        // A combo larger than two earns the "Nx Cluster" label,
                                        // where N is the combo size.
                                        if (temp.ComboSize > 2)
                                        {
                                            ShiftComboText();

                                            ComboText cm = new ComboText(p.GetColor, mouseLoc, Convert.ToString(temp.ComboSize) + "x Cluster");
                                            comboText.Add(cm);
                                        }

                                        if (cascading && showCascadeText)
                                        {
                                            ShiftComboText();
                                            ComboText cm = new ComboText(p.GetColor, mouseLoc, "Cascade!");
                                            comboText.Add(cm);
                                            showCascadeText = false;
                                        }

                                        if (levelGoals[5] > 0)
                                        {
                                            SetCurrentComboScore();

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A particle that collided this frame does not advance.
                    if (!cont)
                    {

                        // While frozen, free particles that did not collide stay put.
                        if (frozenTime <= 0)
                        {
                            p.UpdateFreeParticle(time, orbits[p.OrbitID].OrbitMesh);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Moves the label anchor up 23 pixels, and keeps moving it while it falls within 23 pixels
        /// of any existing label. For example, Y = 300 becomes 277; a label at 280 pushes it to
        /// 254, and then the scan restarts.
        /// </summary>
        public void ShiftComboText()
        {
            mouseLoc.Y -= 23;

            for (int j = 0; j < comboText.Count; j++)
            {
                ComboText cur = (ComboText)comboText[j];

                if (mouseLoc.Y > cur.RectY - 23 && mouseLoc.Y < cur.RectY + 23)
                {
                    mouseLoc.Y -= 23;
                    // Setting j to -1 restarts the scan at index 0 after the loop increment, so
                    // every label is checked again at the new height.
                    j = -1;
                }
            }
        }

        /// <summary>
        /// Moves GROWING_NUCLEUS particles toward the origin and absorbs those that reach the core.
        /// It also recomputes cascading, which is true when any growing particle is still in
        /// flight.
        /// </summary>
        public void UpdateGrowingParticles(float time, Direct3D.Device dev)
        {
            cascading = false;
            foreach (Particle p in particles)
            {
                if (p != null && p.ParticleState == ParticleStates.GROWING_NUCLEUS)
                {
                    Vector3 temp = p.Position;

                    // For example, with coreRadius 50 and particleRadius 10, a particle at
                    // distance 40 or less is absorbed.
                    if (temp.Length() <= (coreRadius - particleRadius))
                    {


                        // The cascade multiplier resets on absorption unless the player holds a
                        // combo that already has more than one particle. In that case combos[0] is
                        // read as the held combo, so the list must be non-empty whenever a
                        // particle is held.
                        if (isParticleSelected)
                        {
                            //Check to see if it's the first particle
                            Combo c = (Combo)combos[0];
                            if (c.ComboSize == 1)
                            {
                                cascadeMultiplier = 1;
                            }
                        }
                        else
                        {
                            cascadeMultiplier = 1;
                        }
                        sounds.Dink();
                        
                        // The core grows, and the particle slot is handed to MoveParticleOutside.
                        core.GrowCore(dev);
                        MoveParticleOutside(p.ParticleID);
                        
                    }
                    else
                    {
                        cascading = true;
                        temp.Normalize();
                        // Each step covers time × growVelocity; for example, 0.1 s at 50 units/s
                        // moves the particle 5 units toward the origin.
                        temp.Scale(time * growVelocity);
                        p.Position -= temp;
                    }
                }
            }

        }

        /// <summary>
        /// Moves DECAYING_NUCEUS particles inward at the same speed as growing ones. On reaching
        /// the core, each one plays a pop, adds a spark effect from the shrinking core to sparks,
        /// and is handed to MoveParticleOutside.
        /// </summary>
        public void UpdateDecayingParticles(float time)
        {

            foreach (Particle p in particles)
            {
                if (p != null && p.ParticleState == ParticleStates.DECAYING_NUCEUS)
                {
                    Vector3 temp = p.Position;

                    if (temp.Length() <= (coreRadius - particleRadius))
                    {
                        sounds.Pop();

                        //Create some sparks
                        sparks.Add(core.DecayCoreAndSpark());

                        MoveParticleOutside(p.ParticleID);
                    }
                    else
                    {
                        temp.Normalize();
                        temp.Scale(time * growVelocity);
                        p.Position -= temp;
                    }
                }
            }

        }

        /// <summary>
        /// Flies ARRIVING particles to their target orbit point at three times growVelocity. On
        /// landing, a particle becomes FREE only if no free or controlled particle is nearby.
        /// </summary>
        public void UpdateArrivingParticles(float elapsedTime, Direct3D.Device dev)
        {
            foreach (Particle p in particles)
            {
                if (p != null && p.ParticleState == ParticleStates.ARRIVING)
                {

                    // The orbit point list may have fewer points than the stored index, so the
                    // index is clamped to the last point.
                    if (orbits[p.OrbitID].OrbitMesh.Count - 1 < p.OrbitPointIndex)
                    {
                        p.OrbitPointIndex = orbits[p.OrbitID].OrbitMesh.Count - 1;
                    }

                    Vector3 temp = (Vector3)orbits[p.OrbitID].OrbitMesh[p.OrbitPointIndex];
                    Vector3 oldPosition = p.Position - temp;

                    // Once within particleRadius, the particle is snapped onto the orbit curve.
                    if (oldPosition.Length() <= particleRadius)
                    {
                        //Put me on orbit
                        p.MoveToNewOrbit(orbits[p.OrbitID].OrbitMesh);

                        //See if anyone iss nearby
                        bool cont = true;

                        // Any free or controlled particle near the landing spot blocks release.
                        // The particle then stays ARRIVING and is checked again on the next frame.
                        foreach(Particle p2 in particles)
                        {
                            if (p2 != null)
                            {
                                if (p2.ParticleState == ParticleStates.FREE || p2.ParticleState == ParticleStates.PARTICLE_CONTROLLED || p2.ParticleState == ParticleStates.PLAYER_CONTROLLED)
                                {
                                    if (p.CollisionNear(p2.Position))
                                    {
                                        cont = false;
                                    }
                                }
                            }
                        }

                        if (cont)
                        {
                            p.SwitchColor();
                            p.ParticleState = ParticleStates.FREE;
                        }
                    }
                    else
                    {
                        oldPosition.Normalize();
                        // For example, 0.1 s at growVelocity 50 moves the particle 15 units toward
                        // its target.
                        oldPosition.Scale(elapsedTime * growVelocity * 3.0f);
                        p.Position -= oldPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Ends every combo in progress by giving all its particles newState and setting their
        /// orbits returning to normal. Only when newState is GROWING_NUCLEUS is the result scored
        /// and counted. combos is always cleared at the end.
        /// </summary>
        public void CompleteCombo(ParticleStates newState, Direct3D.Device dev)
        {
            long tempPoints = 0;
            int tempChains = 0;
            int tempClusters = 0;
            int tempNum = 0;
            bool tempCascade = false;

            foreach (Combo c in combos)
            {
                ArrayList temp = c.ComboList;
                // A combo with no members besides its main particle (for example, a held particle
                // that touched nothing) is skipped entirely, so its main particle's state is left
                // as it was.
                if (temp.Count > 0)
                {
                    if (c.PartOfCascade)
                    {
                        tempCascade = true;
                    }

                    tempNum = 1 + temp.Count;
                    // A combo counts as a cluster when its main particle plus members reach
                    // levelGoals[3]. With an all-zero goal set, as in arcade mode, every scored
                    // combo counts.
                    if (tempNum >= levelGoals[3])
                    {
                        tempClusters++;
                    }

                    tempChains++;
                    particles[c.MainParticle].ParticleState = newState;
                    orbits[particles[c.MainParticle].OrbitID].OrbitState = OrbitStates.RETURNING_TO_NORMAL;
                    // Each combo scores 100 for its first member and 200 for each further member.
                    // For example, 3 members give 100 + 200 + 200 = 500.
                    for (int i = 0; i < temp.Count; i++)
                    {
                        tempPoints += 100;
                        if (i > 0)
                        {
                            tempPoints += 100;
                        }
                        particles[(int)temp[i]].ParticleState = newState;
                        orbits[particles[(int)temp[i]].OrbitID].OrbitState = OrbitStates.RETURNING_TO_NORMAL;
                    }
                }
            }

            //Add in the Combo bonus
            if (newState == ParticleStates.GROWING_NUCLEUS && tempPoints > 0)
            {
                // The base total is multiplied by the number of scoring combos, and by the raised
                // cascade multiplier if any combo was part of a cascade. For example, two combos
                // of 300 each give 600 × 2 = 1200, and with a multiplier rising from 1 to 2 the
                // result is 2400.
                tempPoints *= tempChains;
                if (tempCascade)
                {
                    cascadeMultiplier++;
                    tempPoints *= cascadeMultiplier;
                    numberOfCascades++;
                }
                totalPoints += tempPoints;

                if (tempPoints > comboPoints)
                {
                    comboPoints = tempPoints;
                }

                numberOfClusters += tempClusters;
                // One scoring combo counts as zero chains; each additional one counts as one
                // chain.
                numberOfChains += (tempChains - 1);
                numberOfCombos++;
                //Show the text Combo
                ShiftComboText();

                ComboText cm = new ComboText(Color.White, mouseLoc, "+" + Convert.ToString(tempPoints));
                comboText.Add(cm);
                // showCascadeText is re-armed so that the next cascade shows its label once.
                showCascadeText = true;
            }

            combos.Clear();
        }

        /// <summary>
        /// Ends a single combo by giving its particles newState. An orbit is set returning to
        /// normal only when no other combo still has a particle on it. The combo is then removed,
        /// and the ComboIDs of later combos are renumbered.
        /// </summary>
        public void RemoveCombo(ParticleStates newState, Direct3D.Device dev, int comboNumber)
        {
            bool[] orbitInUse = new bool[numOrbits];

            for (int j = 0; j < numOrbits; j++)
            {
                orbitInUse[j] = false;
            }

            // The first pass marks every orbit touched by any other combo, before this combo's
            // particles change state.
            for (int i = 0; i < combos.Count; i++)
            {
                if (i != comboNumber)
                {
                    Combo tempCombo = (Combo)combos[i];
                    orbitInUse[particles[tempCombo.MainParticle].OrbitID] = true;
                
                    if (tempCombo.ComboSize > 1)
                    {
                        ArrayList indexes = tempCombo.ComboList;
                        foreach (int j in indexes)
                        {
                            orbitInUse[particles[j].OrbitID] = true;
                        }
                    }
                }
            }

            Combo temp = (Combo)combos[comboNumber];
            ArrayList iList = temp.ComboList;

            //I have to release my grip on the sphere before dying. :-)
            if (temp.MainParticle == selectedParticleID && newState == ParticleStates.DECAYING_NUCEUS)
            {
                isParticleSelected = false;
                selectedParticleID = -1;
            }
            
            particles[temp.MainParticle].ParticleState = newState;

            if (!orbitInUse[particles[temp.MainParticle].OrbitID])
            {
                orbits[particles[temp.MainParticle].OrbitID].OrbitState = OrbitStates.RETURNING_TO_NORMAL;
            }

            if (iList.Count > 0)
            {
                for (int i = 0; i < iList.Count; i++)
                {
                    //Test if a chain link is still being used in another combo
                    particles[(int)iList[i]].ParticleState = newState;

                    if (!orbitInUse[particles[(int)iList[i]].OrbitID])
                    {
                        orbits[particles[(int)iList[i]].OrbitID].OrbitState = OrbitStates.RETURNING_TO_NORMAL;
                    }

                }
            }

            // RemoveAt shifts every later combo down one index, so their particles' ComboIDs
            // follow; the live combo score resets.
            combos.RemoveAt(comboNumber);
            for (int i = comboNumber; i < combos.Count; i++)
            {
                Combo later = (Combo)combos[i];
                particles[later.MainParticle].ComboID = i;
                foreach (int j in later.ComboList)
                {
                    particles[j].ComboID = i;
                }
            }
            curComboPoints = 0;
        }

        /// <summary>
        /// Computes the preview score with the same rules as CompleteCombo. The cascade multiplier
        /// is only previewed (current + 1) and is not stored, so the real multiplier changes only
        /// when a combo completes.
        /// </summary>
        public void SetCurrentComboScore()
        {
            long tempPoints = 0;
            int tempChains = 0;
            int nextMultiplier = cascadeMultiplier + 1;
            bool tempCascade = false;

            //tempCombos goes through the whole list to pick out all chains that are on
            foreach (Combo c in combos)
            {
                ArrayList temp = c.ComboList;
                if (temp.Count > 0)
                {
                    if (c.PartOfCascade)
                    {
                        tempCascade = true;
                    }
                    tempChains++;
                    for (int i = 0; i < temp.Count; i++)
                    {
                        tempPoints += 100;
                        if (i > 0)
                        {
                            tempPoints += 100;
                        }
                    }
                }
            }

            //Add the multiplier
            tempPoints *= tempChains;

            //Add in the Cascade bonus
            if (tempCascade)
            {
                //add add the potential points from the cascade; that's all, foo
                tempPoints *= nextMultiplier;
            }

            curComboPoints = tempPoints;
        }

        /// <summary>
        /// Revives the first dead particle as an ARRIVING particle on the given orbit. It gets a
        /// random palette color and a random target orbit point.
        /// </summary>
        public void AddRandomParticle(int orbitID, Direct3D.Device dev)
        {

            //Make sure we don't bang into another particle coming in
            Random rand = new Random();
            bool bad = true;
            int newIndex = 0;
            // The random draw repeats until the chosen point is more than 10 points away from
            // every other particle arriving on the same orbit. For example, if one particle
            // targets point 40, then points 30 to 50 are rejected.
            while (bad)
            {
                bad = false;
                newIndex = rand.Next(orbits[orbitID].OrbitMesh.Count);
                foreach (Particle p in particles)
                {
                    if (p != null && p.ParticleState == ParticleStates.ARRIVING && p.OrbitID == orbitID && newIndex <= p.OrbitPointIndex + 10 && newIndex >= p.OrbitPointIndex - 10)
                    {
                        bad = true;
                    }
                }
            }

            particles[(int)deadParticles[0]].SetColor = particleColors[rand.Next(numColors)];
            particles[(int)deadParticles[0]].SwitchColor();
            particles[(int)deadParticles[0]].OrbitID = orbitID;
            particles[(int)deadParticles[0]].OrbitPointIndex = newIndex;
            particles[(int)deadParticles[0]].ParticleState = ParticleStates.ARRIVING;
            deadParticles.RemoveAt(0);
        }

        /// <summary>
        /// A numbered level is lost when the elapsed time reaches the limit; any mode is lost when
        /// the core is empty.
        /// </summary>
        private bool GameLost()
        {
            if (elapsedTime >= maxTime && !ArcadeModeOn)
            {
                return true;
            }
            if (core.IsCoreEmpty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every goal must be met at the same time, and a goal of 0 is always met. Arcade mode
        /// never reports a win. levelGoals[3] is the cluster size, not a count, so it is not
        /// checked here.
        /// </summary>
        private bool GameWon(float totalTime)
        {
            if (ArcadeModeOn)
            {
                return false;
            }
            if (totalPoints < levelGoals[0])
            {
                return false;
            }
            if (numberOfCombos < levelGoals[1])
            {
                return false;
            }
            if (numberOfClusters < levelGoals[2])
            {
                return false;
            }
            if (numberOfChains < levelGoals[4])
            {
                return false;
            }
            if (numberOfCascades < levelGoals[6])
            {
                return false;
            }
            if (comboPoints < levelGoals[5])
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Uses the same file name pattern as the level constructor, so a true result means that
        /// constructor can open the file.
        /// </summary>
        public static bool DoesLevelExist(int level)
        {
            return File.Exists(GameEngine.MediaPath + @"Level" + level + @".lvl");
        }

        /// <summary>
        /// Returns the full TimeSpan text, without the trimming that Draw applies.
        /// </summary>
        public string TimeRemaining
        {
            get
            {

                return timeLeft.ToString();
            }
        }

		public bool IsGameOver
		{
			get
			{
				return isGameOver;
			}
		}

		public bool IsGameWon
		{
			get
			{
				return isGameWon;
			}
		}

		public string TextGoal
		{
			get
			{
				return textGoal;
			}
		}

        /// <summary>
        /// Draws in back-to-front order: core, orbits, sparks, particles and tip. The HUD is drawn
        /// last in one alpha-blended sprite batch, so that text and panels appear over the scene.
        /// </summary>
        public void Draw(Direct3D.Device device)
        {
            core.Draw(device);
            
            for (int i = 0; i < numOrbits; i++)
            {
                orbits[i].Draw(device);
            }
           
            //Draw the sparks
            foreach (Spark sp in sparks)
            {
                if (sp != null)
                {
                    sp.Draw(device);
                }
            }

            foreach (Particle p in particles)
            {
                if (p != null)
                {
                    p.Draw(device);
                }
            }

            if (tip != null)
            {
                tip.Draw(device);
            }

            textSprite.Begin(Direct3D.SpriteFlags.AlphaBlend);
            // The HUD panels are tinted white at alpha 170, about two-thirds opaque.
            textSprite.Draw(scoreBackgroundTextureLeft, scoreTextureCenter, scoreTexturePositionLeft, System.Drawing.Color.FromArgb(170, 255, 255, 255).ToArgb());
            textSprite.Draw(scoreBackgroundTextureRight, scoreTextureCenter, scoreTexturePositionRight, System.Drawing.Color.FromArgb(170, 255, 255, 255).ToArgb());
            textSprite.Draw(levelNumBackgroundTexture, levelNumTextureCenter, levelNumTexturePosition, System.Drawing.Color.FromArgb(170, 255, 255, 255).ToArgb());

            if (comboText.Count > 0)
            {
                for (int i = 0; i < comboText.Count; i++)
                {
                    ComboText cur = (ComboText)comboText[i];
                    comboFont.DrawText(textSprite, cur.Text, cur.Rect, Direct3D.DrawTextFormat.Center | Direct3D.DrawTextFormat.NoClip, cur.GetColor);
                }
            }

            // HUD rows start 15 pixels from the top and each later row adds 24 through yLoc += 24,
            // so only the goals that are shown take up space.
            int rightJustify = 20;
            int yLoc = 15;

            string time = "--:--";
            Color timeColor = Color.White;

            //Draw my time remaining text
            if (!ArcadeModeOn)
            {
                time = timeLeft.ToString();
                // Dropping the first four characters turns a value such as 00:01:30 into "1:30".
                time = time.Remove(0, 4);

                //Flash the time red when time is running out.
                if (timeLeft.TotalSeconds <= 20 && timeLeft.TotalSeconds % 2 == 0)
                {
                    timeColor = Color.Red;
                }
            }
            gameFont.DrawText(textSprite, "Time left:  " + time, new System.Drawing.Rectangle(rightJustify, yLoc, 0, 0), Direct3D.DrawTextFormat.NoClip, timeColor);
            gameFont.DrawText(textSprite, "Points:  " + totalPoints.ToString(), new System.Drawing.Rectangle(rightJustify, yLoc += 24, 0, 0), Direct3D.DrawTextFormat.NoClip, Color.LawnGreen);
            
            if (!ArcadeModeOn)
            {
                gameFont.DrawText(textSprite, "Level " + levelID.ToString(), new System.Drawing.Rectangle(device.Viewport.Width / 2, 17, 0, 0), Direct3D.DrawTextFormat.Center | Direct3D.DrawTextFormat.NoClip, Color.White);
            }
            else
            {
                gameFont.DrawText(textSprite, "Arcade", new System.Drawing.Rectangle(device.Viewport.Width / 2, 17, 0, 0), Direct3D.DrawTextFormat.Center | Direct3D.DrawTextFormat.NoClip, Color.White);
            }

            //Draw the Level Goals
            if (levelGoals[1] > 0)
            {
                gameFont.DrawText(textSprite, "Combos left:  " + (levelGoals[1] - numberOfCombos).ToString(), new System.Drawing.Rectangle(rightJustify, yLoc += 24, 0, 0), Direct3D.DrawTextFormat.NoClip, Color.CornflowerBlue);
            }

            if (levelGoals[2] > 0)
            {
                gameFont.DrawText(textSprite, levelGoals[3].ToString() + "x Clusters left:  " + (levelGoals[2] - numberOfClusters).ToString(), new System.Drawing.Rectangle(rightJustify, yLoc += 24, 0, 0), Direct3D.DrawTextFormat.NoClip, Color.CornflowerBlue);
            }

            if (levelGoals[4] > 0)
            {
                gameFont.DrawText(textSprite, "Chains left:  " + (levelGoals[4] - numberOfChains).ToString(), new System.Drawing.Rectangle(rightJustify, yLoc += 24, 0, 0), Direct3D.DrawTextFormat.NoClip, Color.CornflowerBlue);
            }

            // This row shows the live combo preview rather than a remaining amount.
            if (levelGoals[5] > 0)
            {
                gameFont.DrawText(textSprite, "Current combo:  " + curComboPoints.ToString(), new System.Drawing.Rectangle(rightJustify, yLoc += 24, 0, 0), Direct3D.DrawTextFormat.NoClip, Color.CornflowerBlue);
            }

            //Do cascades last, because they're weird...heh
            if (levelGoals[6] > 0)
            {
                gameFont.DrawText(textSprite, "Cascades left:  " + (levelGoals[6] - numberOfCascades).ToString(), new System.Drawing.Rectangle(rightJustify, yLoc += 24, 0, 0), Direct3D.DrawTextFormat.NoClip, Color.CornflowerBlue);
            }

            //Draw the goal box
            gameFont.DrawText(textSprite, "Level Goal:", new System.Drawing.Rectangle(device.Viewport.Width - 128, 23, 0, 0), Direct3D.DrawTextFormat.Center | Direct3D.DrawTextFormat.NoClip, Color.White);
            gameFont.DrawText(textSprite, textGoal, new System.Drawing.Rectangle(device.Viewport.Width - 128, 47, 0, 0), Direct3D.DrawTextFormat.Center | Direct3D.DrawTextFormat.NoClip, Color.LawnGreen);
            textSprite.End();
        }

    }
}
