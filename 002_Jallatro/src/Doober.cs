/*
 * Throws a pickup outward from its spawn point and draws it to the hero, where it announces its
 * type and goes back to a pool. Reset picks a clear landing point and a flat velocity that covers
 * the throw distance in one flight time. Update then moves the pickup each frame: it follows an
 * arc while the flight clock runs, is pulled toward the hero once the clock has expired, and is
 * collected within a small radius of the hero. Pause and Unpause gate all per-frame motion, and
 * Reset must run again before each reuse.
 */
using System;
using UnityEngine;
using Jallatro.Constants;

public class Doober : GameBehaviour
{
							public Doober.DooberType type;

							public float dooberDistance = 7f;

							public float dooberVelocity = 10f;

							public GameObject trailEffect;

							public float trailYOffset = 0.25f;

							/// <summary>
							/// Time.time at launch; Update measures flight progress from it.
							/// </summary>
							private float startCount;

							/// <summary>
							/// Flight duration in seconds; the horizontal speed is scaled so the
							/// throw distance is covered in this time.
							/// </summary>
							private float time;

							/// <summary>
							/// Launch angle in radians, passed to Tan and Cos in heightAlongCurve.
							/// </summary>
							private float dooberAngle;

							private bool collected;

							private bool paused;

							private float m_collectionRadius;

							private float m_heroPullStrength;

							private float m_dampAmount;

							private Vector3 m_velocity;

							private float m_rotationSpeed;

							/// <summary>
							/// The spawned trail instance, as opposed to the trailEffect prefab;
							/// Reset destroys it.
							/// </summary>
							private GameObject m_trailEffect;

							private GameObject m_hero;

							public enum DooberType
{
								Coin, 
								Health, 
								Item, 
								Chest, 
								Critical, 
								Spell, 
								ArmorUp, 
								AttackDamageUp
							}

							private void Awake()
{
								this.Reset();
							}

							private void CheckForCurrentHero()
{
								if (this.m_hero != null && this.m_hero.activeInHierarchy)
{
									return ;
								}
								this.m_hero = GameHelper.FindHero();
							}

							/// <summary>
							/// Restores the launch state; Chest overwrites the public distance and
							/// velocity fields, so those values stay in place for later resets.
							/// With distance 7 and time 1 the flat speed is 7 units per second; a
							/// chest gets 3.
							/// </summary>
							public void Reset()
{
								this.time = 1f;
								this.dooberAngle = 1.3962634f;
								this.collected = false;
								this.paused = false;
								this.m_collectionRadius = 0.75f;
								this.m_heroPullStrength = 2f;
								this.m_dampAmount = 2f;
								this.m_velocity = Vector3.zero;
								this.m_rotationSpeed = 1f;

								if (this.m_trailEffect)
								{
									UnityEngine.Object.Destroy(this.m_trailEffect);
								}
								this.m_trailEffect = null;
								this.m_hero = null;

								if (this.type == Doober.DooberType.Chest)
{
									this.dooberAngle = 1.4835298f;
									this.dooberDistance = 3f;
									this.dooberVelocity = 10f;
								}
								Vector3 position = base.transform.position;
								Vector3 targetPoint = this.DeterministicPointOnCircle(position, this.dooberDistance, false);
								// Only the XZ direction to the chosen point is kept; the height
								// comes from heightAlongCurve.
								this.m_velocity = targetPoint - position;
								this.m_velocity.y = 0f;
								this.m_velocity.Normalize();
								this.m_velocity *= this.dooberDistance / this.time;
								this.startCount = Time.time;
							}

							public void Pause()
{
								this.paused = true;
							}

							public void Unpause()
{
								this.paused = false;
							}

							private void Update()
{
								if (this.paused)
								{
									return ;
								}
								if (!this.collected)
{
									// Spins about the local axis while in flight and about the
									// world axis once collected.
									base.transform.Rotate(0f, 360f * Time.deltaTime * this.m_rotationSpeed, 0f);
								}
								else
								{
									base.transform.Rotate(0f, 360f * Time.deltaTime * this.m_rotationSpeed, 0f, Space.World);
								}

								CheckForCurrentHero();

								if (this.m_hero == null)
								{
									UnityEngine.Object.Destroy(this.gameObject);
								}
								else if ((this.m_hero != null && DestroyableObject.IsDestroyed(this.m_hero)))
								{
									UnityEngine.Object.Destroy(this.gameObject);
								}

								float elapsedTime = Time.time - this.startCount;
								// Normalised progress from 0 to 1; isFlightOver marks that the flight time
								// has passed.
								float flightProgress = Mathf.Clamp01(elapsedTime / this.time);
								bool isFlightOver = false;
								if (elapsedTime > this.time)
								{
									isFlightOver = true;
								}
								if (!this.collected)
								{
									if (this.m_hero != null)
									{
										Vector3 toHero = this.m_hero.transform.position - base.transform.position;
										toHero.y = 0f;
										float magnitude = toHero.magnitude;
										// The collection test uses flat XZ distance only, so
										// height differences are ignored.
										if (magnitude <= this.m_collectionRadius)
										{
											this.collected = true;

											PFX.Notify(this, "DOOBER_COLLECTED");

											PFX.Play(m_hero, base.gameObject, "DOOBER_REVEAL");

											MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.DooberCollect, false);

											this.BroadcastCollectedMessages();

											base.transform.rotation = Quaternion.identity;

											// The pickup returns to the pool rather than being
											// destroyed; the rotation was reset just before this
											// so a reused pickup starts upright.
											MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(base.gameObject, 0f);
										}
										else if (isFlightOver)
										{
											// A trail is spawned at most once per flight and never
											// on low-end devices.
											if (this.m_trailEffect == null && !QualitySettingsUtil.IsLowEndDevice() && this.trailEffect != null)
											{
												this.m_trailEffect = (GameObject)UnityEngine.Object.Instantiate(this.trailEffect, base.transform.position + new Vector3(0f, this.trailYOffset, 0f), Quaternion.identity);
												this.m_trailEffect.transform.parent = base.transform;
											}

											// The pull is added on every frame and the speed is
											// capped at ten times the pull; with a pull of 2 the
											// cap is 20.
											this.m_velocity += toHero.normalized * this.m_heroPullStrength;
											float maxSpeed = this.m_heroPullStrength * 10f;
											if (this.m_velocity.magnitude > maxSpeed)
											{
												this.m_velocity = this.m_velocity.normalized * maxSpeed;
											}
										}
									}
									// Height follows the arc for the distance flown so far, raised
									// by 1. Progress stops at 1, so after the flight the height
									// holds at the value for the full distance.
									float arcHeight = this.heightAlongCurve(this.dooberAngle, this.dooberVelocity, this.dooberDistance * flightProgress);
									base.transform.position = new Vector3(base.transform.position.x + this.m_velocity.x * Time.deltaTime, arcHeight + 1f, base.transform.position.z + this.m_velocity.z * Time.deltaTime);
								}
								else
								{
									this.m_rotationSpeed += 4f * Time.deltaTime;
									base.transform.position += this.m_velocity * Time.deltaTime;
								}
								if (isFlightOver)
								{
									// After the flight the velocity eases toward zero at a rate of
									// the frame time times m_dampAmount, which works against the
									// hero pull.
									this.m_velocity = Vector3.Lerp(this.m_velocity, Vector3.zero, Time.deltaTime * this.m_dampAmount);
								}
							}

							/// <summary>
							/// Makes up to six tries (triesLeft counts 5 down to 0). Each try picks a
							/// random angle, or a fixed 90 degrees for a flyoff, and sphere-casts
							/// toward that point. It stops at the first point with no hit;
							/// otherwise it returns the last point it tried.
							/// </summary>
							private Vector3 DeterministicPointOnCircle(Vector3 center, float radius, bool isFlyoff = false)
{
								Vector3 point = base.transform.position;
								int triesLeft = 5;
								float height = 0.5f;
								while (triesLeft-- >= 0)
{
									// Reseeds the global Random generator with a value drawn from
									// it.
									UnityEngine.Random.seed = UnityEngine.Random.Range(0, 1000);
									float angleDegrees = (!isFlyoff) ? (UnityEngine.Random.value * 360f) : 90f;
									float x = center.x + radius * Mathf.Sin(angleDegrees * Mathf.Deg2Rad);
									float y = height;
									float z = center.z + radius * Mathf.Cos(angleDegrees * Mathf.Deg2Rad);
									point = new Vector3(x, y, z);
									RaycastHit raycastHit;
									LayerMask layerMask = 262401;
									if (!UnityEngine.Physics.SphereCast(base.transform.position, height, point - base.transform.position, out raycastHit, (point - base.transform.position).magnitude, layerMask))
{
										break;
									}
								}
								return point;
							}

							/// <summary>
							/// Height of a projectile arc at horizontal distance x: x·tanθ −
							/// 9.8x²/(2(v·cosθ)²). Clamping keeps the result between 0 and 1000, so
							/// where the arc would dip below its start the pickup stays at the base
							/// height. At distance 0 the height is 0.
							/// </summary>
							private float heightAlongCurve(float angle, float velocity, float distance)
{
								float linearHeight = distance * Mathf.Tan(angle);
								float gravityTerm = 9.8f * (distance * distance);
								float horizontalVelocity = velocity * Mathf.Cos(angle);
								float twiceHorizontalVelocitySquared = horizontalVelocity * horizontalVelocity * 2f;
								float gravityDrop = gravityTerm / twiceHorizontalVelocitySquared;
								float height = Mathf.Clamp(linearHeight - gravityDrop, 0f, 1000f);
								return height;
							}

							private void BroadcastCollectedMessages()
{
								// Coin and Item send no message. Each broadcast runs only when
								// some listener is registered.
								switch (this.type)
								{
								case Doober.DooberType.Health:
									if (Messenger.HasListener("HEALTH_POTION_COLLECTED"))
{
										Messenger.Broadcast("HEALTH_POTION_COLLECTED");
									}
									break;

								case Doober.DooberType.Critical:
									if (Messenger.HasListener("CRITICAL_POTION_COLLECTED"))
{
										Messenger.Broadcast("CRITICAL_POTION_COLLECTED");
									}
									break;

								case Doober.DooberType.Spell:
									if (Messenger.HasListener("SPELL_POTION_COLLECTED"))
{
										Messenger.Broadcast("SPELL_POTION_COLLECTED");
									}
									break;

								case Doober.DooberType.ArmorUp:
									if (Messenger.HasListener("ARMOR_UP_POTION_COLLECTED"))
{
										Messenger.Broadcast("ARMOR_UP_POTION_COLLECTED");
									}
									break;

								case Doober.DooberType.AttackDamageUp:
									if (Messenger.HasListener("ATTACK_DAMAGE_UP_POTION_COLLECTED"))
{
										Messenger.Broadcast("ATTACK_DAMAGE_UP_POTION_COLLECTED");
									}
									break;

								case Doober.DooberType.Chest:
									if (Messenger.HasListener("TREASURE_CHEST_COLLECTED"))
{
										Messenger.Broadcast("TREASURE_CHEST_COLLECTED");
									}
									break;
								}
							}
						}
