/*
 * Moves, rotates or scales a set of target nodes toward a configured vector. It uses one tween per
 * node, and all of them share the same time, easing, loop and ping-pong settings. Initialize reads
 * the settings and maps the ease type and ease function onto a Tween.EaseType. Start refuses to
 * run twice at once, discards old tweens, builds fresh ones through SetupTweens, and attaches
 * callbacks only to the last non-null tween, which drives completion and the repeat and reverse
 * relations. Start values captured in initialVector serve offsets, the reset on each loop repeat,
 * and the optional reset in Stop.
 */
#region

using BookPlayer.Components;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

#endregion

namespace BookPlayer.Actions
{
    public class TransformAction : BaseAction
    {
        /// <summary>
        /// Expected to be "rotation", "scale" or "position". Any other value leaves every tween
        /// slot null, so Start completes at once.
        /// </summary>
        private string    transformType;
        /// <summary>
        /// Blocks re-entry into Start. It is cleared by ResetAction, by StopPlaying, or by the
        /// final callback of the last tween.
        /// </summary>
        private bool      playing;
        /// <summary>
        /// Index-aligned with targetNodes, with a slot left null for a null node. While this array
        /// is non-null, SetupTweens returns it unchanged.
        /// </summary>
        private Tween.Base[] tweens;

        public Vector3 targetVector;
        public bool loop;
        public bool pingPong;
        public bool isLocal;
        public bool isOffset;
        public bool resetOnStop;

        /// <summary>
        /// Holds one start value per target node, index-aligned with targetNodes, and zero for a
        /// null node.
        /// </summary>
        public Vector3[] initialVector;
        private      Tween.EaseType easeType;

        public override void Initialize()
        {
            base.Initialize();
            
            transformType = data.Get<string>("transform_type");

            loop     = data.Get<bool>("loop", false);
            pingPong = data.Get<bool>("ping_pong");
            isLocal  = data.Get<bool>("is_local", true);
            isOffset = data.Get<bool>("is_offset", false);

            resetOnStop = data.Get<bool>("reset_on_stop", false);

            string easeType     = data.Get<string>("ease_type");
            string easeFunction = data.Get<string>("ease_function");

            // Either marker forces linear easing. Otherwise the name is built from the ease type
            // plus a suffix: for example, "easeOut" with "Power1" gives "easeOutQuad".
            if (easeType == "easeNone" || easeFunction == "Power0")
            {
                this.easeType = Tween.EaseType.easeLinear;
            }
            else
            {
                string easeName = easeType;

                switch (easeFunction)
                {
                    case "Power1":
                        easeName += "Quad";
                        break;
                    case "Power2":
                        easeName += "Cubic";
                        break;
                    case "Power3":
                        easeName += "Quart";
                        break;
                    case "Power4":
                        easeName += "Quint";
                        break;
                    case "Bounce":
                        easeName += "Bounce";
                        break;
                    case "Circ":
                        easeName += "Circ";
                        break;
                    case "Expo":
                        easeName += "Expo";
                        break;
                    case "Sine":
                        easeName += "Sine";
                        break;
                    default:
                        // No ease function, or one not listed, eases linearly.
                        easeName = "easeLinear";
                        break;
                }

                // Enum.Parse is case-sensitive here and throws if the built name is not a
                // Tween.EaseType member.
                this.easeType = (Tween.EaseType)System.Enum.Parse(typeof(Tween.EaseType), easeName);
            }

            targetVector = data.Get<Vector3>("target_vector", Vector3.zero);

            // Rotation targets are read as radians and converted to degrees, so PI/2 becomes 90.
            if (transformType == "rotation")
            {
                targetVector = targetVector * 180 / Mathf.PI;
            }
        }

        public override void ResetAction()
        {
            base.ResetAction();

            playing = false;
        }

        public override void Start()
        {
            // With no target nodes, both the base start and completion are skipped.
            if (targetNodes == null || targetNodes.Length == 0)
                return;

            // A Start while tweens from an earlier Start are still running is ignored.
            if (playing)
                return;

            playing = true;

            base.Start();

            // SetupTweens reuses any existing array, so leftover tweens must be stopped and
            // cleared before fresh ones can be built.
            if (tweens != null)
            {
                foreach (Tween.Base t in tweens)
                {
                    t?.Stop();
                }
                tweens = null;
            }

            SetupTweens();

            if (tweens.Length > 0)
            {
                // Trailing null nodes leave null slots, so the code searches for the last real
                // tween. Because all tweens share time and easing, that tween stands in for the
                // whole group.
                Tween.Base lastTween = System.Array.FindLast(tweens, t => t != null);

                if (lastTween != null)
                {
                    if (!lastTween.loop)
                    {
                        // Releases the re-entry guard once the last tween ends.
                        lastTween.OnFinal(() => {
                            playing = false;
                        });

                        // Finishes every tween and drops the array before completing, so the next
                        // Start builds new tweens from the current node values.
                        lastTween.OnComplete(() =>
                        {
                            if (tweens != null)
                            {
                                foreach (Tween.Base t in tweens)
                                {
                                    t?.Finish();
                                }
                                tweens = null;
                            }

                            Complete();
                        });
                    } else
                    {
                        // On every loop repeat, the nodes snap back to their captured start values
                        // before the "Repeat" relation fires.
                        lastTween.OnRepeat(() =>
                        {
                            ResetState();
                            InvokeRelations("Repeat");
                        });
                    }

                    // With ping-pong, each reversal of the last tween fires the "Reverse"
                    // relation.
                    if (lastTween.pingpong)
                    {
                        lastTween.OnReverse(() =>
                        {
                            InvokeRelations("Reverse");
                        });
                    }

                    // Tweens start only after the callbacks are attached.
                    foreach (Tween.Base t in tweens)
                    {
                        t?.Start();
                    }
                } else
                {
                    // Every slot is null, either from null nodes or from an unknown transform
                    // type, so the action completes at once.
                    Complete();
                }

            } else
            {
                Complete();
            }
        }

        /// <summary>
        /// Builds the tweens once and caches them in the tweens field. Later calls return the
        /// cached array until Start, its completion, or StopPlaying clears it.
        /// </summary>
        public Tween.Base[] SetupTweens()
        {
            if (tweens != null)
                return tweens;

            tweens = new Tween.Base[targetNodes.Length];

            // Creates the tween for one node according to transformType. Time, easing, loop and
            // target are applied afterwards.
            System.Func<Node, Tween.TweenVector3> createTween;

            switch (transformType)
            {
                case "rotation":
                    createTween = (Node n) =>
                    {
                        return TweenRotate.Rotate(n, 1, 0).DisableAngleFixing;
                    };
                    break;

                case "scale":
                    createTween = (Node n) =>
                    {
                        return Tween.Scale(n, 1, 0);
                    };
                    break;

                case "position":
                    createTween = (Node n) =>
                    {
                        Tween.TweenVector3 t = Tween.Move(n, time, 0).SetLocal(isLocal);

                        // Moving a node that has a mesh refreshes its render order on every tween
                        // update.
                        if (n.meshComponent != null)
                        {
                            t.OnUpdate(() => {
                                player.renderOrderManager.UpdateHierarchy(n);
                            });
                        }

                        return t;
                    };
                    break;

                default:
                    // For an unknown type, returns the array with all slots null and leaves
                    // initialVector unchanged.
                    return tweens;
            }

            // Start values are captured before any tween runs; offsets, repeats and reset-on-stop
            // all rely on them. A null target node keeps a zero entry.
            if (transformType == "rotation")
            {
                initialVector = System.Array.ConvertAll(targetNodes, n => n != null ? n.localRotation : Vector3.zero);
            } else if (transformType == "position")
            {
                initialVector = System.Array.ConvertAll(targetNodes, n => n != null ? n.transform.localPosition : Vector3.zero);
            } else if (transformType == "scale")
            {
                initialVector = System.Array.ConvertAll(targetNodes, n => n != null ? n.transform.localScale : Vector3.zero);
            }

            for (int i = 0; i < targetNodes.Length; i++)
            {
                if (targetNodes[i] == null)
                    continue;

                // Finishes any running "tap-bounce" tween on the node first, so that tween does
                // not drive the scale at the same time.
                if (transformType == "scale")
                {
                    Tween.Finish(targetNodes[i], "tap-bounce");
                }

                var target = targetVector;

                // Offset mode adds the start value: for example, a target of (1,0,0) with a start
                // of (2,3,0) moves the node to (3,3,0).
                if (isOffset)
                {
                    target += initialVector[i];
                }

                Tween.TweenVector3 tween = createTween(targetNodes[i]).To(target);

                // Rotation starts explicitly from the node's current local rotation.
                if (transformType == "rotation")
                {
                    tween.From(targetNodes[i].localRotation);
                }

                tween
                    .SetLoop(loop)
                    .SetPingPong(pingPong);

                tween
                    .Ease(easeType)
                    .Time(time)
                    .Tags("transform", tweenSceneTag);

                // Tweens built while the scene is paused start out paused.
                if (scene.IsPaused)
                {
                    tween.Pause();
                }

                tweens[i] = tween;
            }

            return tweens;
        }

        public override void Stop()
        {
            // Restores start values only if they were captured for the same number of target
            // nodes. Otherwise the nodes keep their current values.
            if (resetOnStop && initialVector != null && initialVector.Length == targetNodes.Length)
            {
                if (transformType == "rotation")
                {
                    for (int i = 0; i < targetNodes.Length; i++)
                    {
                        if (targetNodes[i] != null)
                            targetNodes[i].localRotation = initialVector[i];
                    }
                } else if (transformType == "position")
                {
                    for (int i = 0; i < targetNodes.Length; i++)
                    {
                        if (targetNodes[i] != null)
                            targetNodes[i].transform.localPosition = initialVector[i];
                    }
                } else if (transformType == "scale")
                {
                    for (int i = 0; i < targetNodes.Length; i++)
                    {
                        if (targetNodes[i] != null)
                            targetNodes[i].transform.localScale = initialVector[i];
                    }
                }
            }

            base.Stop();
        }

        /// <summary>
        /// Stops and discards all tweens without finishing them and releases the re-entry guard, so
        /// the next Start rebuilds from the nodes' current values.
        /// </summary>
        public override void StopPlaying()
        {
            base.StopPlaying();

            playing = false;

            if (tweens != null)
            {
                foreach (Tween.Base t in tweens)
                {
                    t?.Stop();
                }
                tweens = null;
            }
        }

        /// <summary>
        /// Snaps every non-null node back to its captured start value. It is called on each loop
        /// repeat, after SetupTweens has filled initialVector.
        /// </summary>
        private void ResetState()
        {
            if (transformType == "rotation")
            {
                for (int i = 0; i < targetNodes.Length; i++)
                {
                    if (targetNodes[i] != null)
                        targetNodes[i].localRotation = initialVector[i];
                }
            } else if (transformType == "position")
            {
                for (int i = 0; i < targetNodes.Length; i++)
                {
                    if (targetNodes[i] != null)
                        targetNodes[i].transform.localPosition = initialVector[i];
                }
            } else if (transformType == "scale")
            {
                for (int i = 0; i < targetNodes.Length; i++)
                {
                    if (targetNodes[i] != null)
                        targetNodes[i].transform.localScale = initialVector[i];
                }
            }
        }

    }
}
