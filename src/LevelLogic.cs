using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Direct3D = Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	public partial class Level
	{
        /// <summary>
        /// Makes the core, every orbit of the array, the particles, the HUD and the waiting point
        /// for dead particles. Runs before curParticlesOnOrbit exists.
        /// </summary>
        private void InitializeLevel(Direct3D.Device device)
        {
            combos = new ArrayList();
            comboText = new ArrayList();
            sparks = new ArrayList();

            // The outer shell sits at radius 20 with particles of radius 10, so the core reaches
            // 30; a particle is absorbed once its centre is on the outer shell.
            coreRadius = 30;
            core = new Core(device, coreRadius, numColors, innerCoreOnly);

            // Rest radii 33, 54, 75, 96, 117 (maxSize is the rest diameter): the first is outside
            // the core, the third still fully in view, the fifth at the sides of the view. On
            // these whole-unit meshes neighbours stay at least 20.1 apart, so particles on
            // different orbits never touch at rest.
            for (int i = 0; i < orbits.Length; i++)
            {
                orbits[i] = new Orbit(i, 2 * (33 + 21 * i), Color.SlateGray.ToArgb(), 120);
            }

            // Dead particles wait beyond the top corner of the view.
            xMax = 160;
            yMax = 120;

            // The first numOrbits * maxParticlesPerOrbit particles are spread evenly over their
            // orbits; in arcade the rest wait outside until a step up lets them join.
            Random rand = new Random();
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new Particle(device, i, particleColors[rand.Next(numColors)], 0, particleRPM);

                if (i < numOrbits * maxParticlesPerOrbit)
                {
                    particles[i].OrbitID = i / maxParticlesPerOrbit;
                    ArrayList mesh = orbits[particles[i].OrbitID].OrbitMesh;
                    particles[i].OrbitPointIndex = (i % maxParticlesPerOrbit) * mesh.Count / maxParticlesPerOrbit;
                    particles[i].Position = (Vector3)mesh[particles[i].OrbitPointIndex];
                }
                else
                {
                    particles[i].ParticleState = ParticleStates.DEAD;
                    particles[i].Position = new Vector3(xMax, yMax, 0);
                }
            }

            maxFrozenTime = 1.0f;
            timeLeft = TimeSpan.FromSeconds(maxTime);

            comboFont = new Direct3D.Font(device, new System.Drawing.Font("Arial", 14, FontStyle.Bold));
            gameFont = new Direct3D.Font(device, new System.Drawing.Font("Arial", 12, FontStyle.Bold));
            textSprite = new Direct3D.Sprite(device);

            // The panels hang from the top edge: the left one (256x112) behind the column of
            // texts, the right one (256x80) behind the goal box and the small one (128x48)
            // behind the level number.
            scoreBackgroundTextureLeft = Direct3D.TextureLoader.FromFile(device, GameEngine.MediaPath + @"textures\score_left.png");
            scoreBackgroundTextureRight = Direct3D.TextureLoader.FromFile(device, GameEngine.MediaPath + @"textures\score_right.png");
            levelNumBackgroundTexture = Direct3D.TextureLoader.FromFile(device, GameEngine.MediaPath + @"textures\level_number.png");
            scoreTextureCenter = new Vector3(128, 0, 0);
            scoreTexturePositionLeft = new Vector3(128, 0, 0);
            scoreTexturePositionRight = new Vector3(device.Viewport.Width - 128, 0, 0);
            levelNumTextureCenter = new Vector3(64, 0, 0);
            levelNumTexturePosition = new Vector3(device.Viewport.Width / 2, 0, 0);

            // Arcade settings step up as the score passes these points.
            if (ArcadeModeOn)
            {
                changeMaxPart = 2000;
                changeOrbits = 4000;
                changeColors = 6000;
                changeRPM = 8000;
                changeDecay = 10000;
            }
        }

        /// <summary>
        /// Takes a particle off its orbit to wait outside the view until it is brought back.
        /// </summary>
        private void MoveParticleOutside(int id)
        {
            particles[id].ParticleState = ParticleStates.DEAD;
            particles[id].Position = new Vector3(xMax, yMax, 0);
            curParticlesOnOrbit[particles[id].OrbitID]--;
            deadParticles.Add(id);
        }

        /// <summary>
        /// Runs one frame. After the level has ended only the sparks, combo texts and tip go on.
        /// </summary>
        public void Update(float elapsedTime, Direct3D.Device dev)
        {
            if (!isGameOver)
            {
                this.elapsedTime += elapsedTime;
                timeLeft = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(0, maxTime - this.elapsedTime)));

                core.RotateCore(elapsedTime);

                decayTime -= elapsedTime;
                if (decayTime <= 0)
                {
                    core.DecayCore();
                    decayTime = coreDecayRate;
                }

                for (int i = 0; i < numOrbits; i++)
                {
                    if (orbits[i].OrbitState == OrbitStates.RETURNING_TO_NORMAL)
                    {
                        orbits[i].ReturnToNormal(elapsedTime);
                        foreach (Particle p in particles)
                        {
                            if (p.OrbitID == i && p.ParticleState == ParticleStates.FREE)
                            {
                                p.MoveToNewOrbit(orbits[i].OrbitMesh);
                            }
                        }
                    }
                }

                UpdateControlledParticles();
                UpdateFreeParticles(elapsedTime, dev);
                UpdateGrowingParticles(elapsedTime, dev);
                UpdateDecayingParticles(elapsedTime);
                UpdateArrivingParticles(elapsedTime, dev);

                // One dead particle a second comes back, to the first orbit with room.
                if (deadParticles.Count > 0)
                {
                    newParticleTime += elapsedTime;
                    for (int i = 0; i < numOrbits && newParticleTime >= 1.0f; i++)
                    {
                        if (curParticlesOnOrbit[i] < maxParticlesPerOrbit)
                        {
                            AddRandomParticle(i, dev);
                            curParticlesOnOrbit[i]++;
                            newParticleTime = 0;
                        }
                    }
                }

                // Each threshold passed steps its setting up once and moves on by 10000 points;
                // new particle slots join the dead pool.
                if (ArcadeModeOn)
                {
                    if (totalPoints >= changeMaxPart && maxParticlesPerOrbit < 5)
                    {
                        for (int i = 0; i < numOrbits; i++)
                        {
                            deadParticles.Add(numOrbits * maxParticlesPerOrbit + i);
                        }
                        maxParticlesPerOrbit++;
                        changeMaxPart += 10000;
                    }
                    if (totalPoints >= changeOrbits && numOrbits < orbits.Length)
                    {
                        for (int i = 0; i < maxParticlesPerOrbit; i++)
                        {
                            deadParticles.Add(numOrbits * maxParticlesPerOrbit + i);
                        }
                        numOrbits++;
                        changeOrbits += 10000;
                    }
                    if (totalPoints >= changeColors && numColors < particleColors.Length)
                    {
                        numColors++;
                        core.NumColors = numColors;
                        changeColors += 10000;
                    }
                    if (totalPoints >= changeRPM)
                    {
                        particleRPM++;
                        foreach (Particle p in particles)
                        {
                            p.RPM = particleRPM;
                        }
                        changeRPM += 10000;
                    }
                    if (totalPoints >= changeDecay && coreDecayRate > 1)
                    {
                        coreDecayRate--;
                        changeDecay += 10000;
                    }
                }

                if (!ArcadeModeOn && playTimeOutSound && timeLeft.TotalSeconds <= 20)
                {
                    sounds.TimeIsRunningOut();
                    playTimeOutSound = false;
                }

                sounds.Heartbeat(core.NumParticles <= 4);

                if (Math.Floor(this.elapsedTime / soundtrackTime) > Math.Floor((this.elapsedTime - elapsedTime) / soundtrackTime))
                {
                    sounds.NextTrack();
                }

                // A win ends the level too.
                isGameWon = GameWon(this.elapsedTime);
                isGameOver = isGameWon || GameLost();
            }

            if (isGameOver && playEndLevelSound)
            {
                sounds.Heartbeat(false);
                if (isGameWon)
                {
                    sounds.Cheer();
                }
                else
                {
                    sounds.Explode();
                }
                playEndLevelSound = false;
            }

            for (int i = sparks.Count - 1; i >= 0; i--)
            {
                Spark sp = (Spark)sparks[i];
                sp.UpdatePosition(elapsedTime);
                if (sp.DeleteMe)
                {
                    sparks.RemoveAt(i);
                }
            }

            for (int i = comboText.Count - 1; i >= 0; i--)
            {
                if (!((ComboText)comboText[i]).UpdateAlpha(elapsedTime))
                {
                    comboText.RemoveAt(i);
                }
            }

            if (tip != null)
            {
                tip.Update(elapsedTime);
                if (tip.DeleteMe)
                {
                    tip.Dispose();
                    tip = null;
                }
            }
        }
	}
}
