/*
 * Animates a node's children in one of two modes, picked in Initialize by whether the component
 * data has an "swf" entry: frame-based sprite playback or keyframed property tweens. For SWF,
 * SwfData turns a loaded table into per-character timelines of absolute frames, Reset binds each
 * timeline to a descendant mesh by name, and SetFrame writes one frame's transform, pivot,
 * rotation, scale, colour and draw order onto each bound mesh. For tweens, Initialize builds
 * per-target, per-property keyframe lists, Reset resolves each target node, and SetTime finds the
 * active keyframe pair, eases between them and writes one property back. Play drives SetTime from
 * zero to TotalTime in a repeating tween, and Reset must run before playback so that targets and
 * meshes are bound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer.Components
{
    public class TimelineComponent : BaseComponent
    {
        /// <summary>
        /// Holds a parsed SWF animation: one Character per entry in the table's "characters" list
        /// and one Timeline per frame list of each character, with every frame already resolved to
        /// absolute values.
        /// </summary>
        public class SwfData
        {
            public int framesCount = 0;
            /// <summary>
            /// -1 means no frame has been applied yet, so the next SetFrame call writes whatever
            /// frame it is given.
            /// </summary>
            public int currentFrame = -1;
            /// <summary>
            /// Both start at the table's "maxDepth" value and are widened by the depth of every
            /// stored frame, so minDepth ends up as the smallest depth seen, or that starting value
            /// if none is lower.
            /// </summary>
            public int minDepth = 0;
            public int maxDepth = 0;
            public float frameRate = 0;
            public Character[] characters;
            public Timeline[] timelines;

            /// <summary>
            /// Expects "characters" to be an ArrayList of Hashtables, each with a "timelines"
            /// ArrayList whose entries are lists of frame Hashtables, and reads "frames" and
            /// "frameRate" from the top level.
            /// </summary>
            public SwfData(Hashtable h)
            {
                var charactersHashtable = h.Get<ArrayList>("characters");
                var timelines           = new List<Timeline>(charactersHashtable.Count);

                framesCount = h.GetInt("frames", 0);
                frameRate   = h.GetFloat("frameRate", 0);

                minDepth = maxDepth = h.GetInt("maxDepth", 0);
                characters = new Character[charactersHashtable.Count];

                for (int i = 0; i < charactersHashtable.Count; i++)
                {
                    Hashtable characterNode = charactersHashtable[i] as Hashtable;

                    // Sizes and pivots are divided by 50, the same factor used for translations
                    // below, so character geometry and frame positions share one unit.
                    Character character = new Character
                    {
                        width   = characterNode.GetFloat("width", 0) / 50f,
                        height  = characterNode.GetFloat("height", 0) / 50f,
                        pivotX  = characterNode.GetFloat("pivotX", 0) / 50f,
                        pivotY  = characterNode.GetFloat("pivotY", 0) / 50f,
                    };

                    characters[i] = character;

                    int characterId         = characterNode.GetInt("id", 0);
                    string characterIdStr   = characterId.ToString();

                    ArrayList timelinesArray = characterNode.Get<ArrayList>("timelines");
                    this.timelines = new Timeline[timelinesArray.Count];

                    for (int j = 0; j < timelinesArray.Count; j++)
                    {
                        // Each timeline is a list with one entry per frame, and index k of that
                        // list becomes frame k of the animation.
                        var frames = timelinesArray[j] as ArrayList;

                        Frame[] swfFrames = new Frame[frames.Count];
                        // Frames only list the properties that changed, so prevFrame carries every
                        // value forward from earlier frames of this timeline; it starts opaque
                        // white with zero translation and rotation and unit scale.
                        var prevFrame = new Frame {
                            color = new Color32(0xff, 0xff, 0xff, 0xff),
                        };

                        for (int k = 0; k < swfFrames.Length; k++)
                        {
                            Hashtable frame = frames[k] as Hashtable;
                            // A non-Hashtable entry leaves slot k null, and SetFrame hides the
                            // mesh on that frame.
                            if (frame == null)
                            {
                                continue;
                            }

                            // Each property present in the frame overwrites the carried value;
                            // absent ones keep their previous setting.
                            object value = null;
                            if ((value = frame["translateX"]) != null)  { prevFrame.translateX = GetFloat(value) / 50f;}
                            if ((value = frame["translateY"]) != null)  { prevFrame.translateY = GetFloat(value) / 50f;}
                            if ((value = frame["rotate0"]) != null)     { prevFrame.rotate0 = GetFloat(value);}
                            if ((value = frame["rotate1"]) != null)     { prevFrame.rotate1 = GetFloat(value);}
                            if ((value = frame["scaleX"]) != null)      { prevFrame.scaleX = GetFloat(value);}
                            if ((value = frame["scaleY"]) != null)      { prevFrame.scaleY = GetFloat(value);}
                            if ((value = frame["depth"]) != null)       { prevFrame.depth = GetInt(value);}
                            // The boxed value is unboxed straight to Color32, so the table must
                            // hold a Color32 here.
                            if ((value = frame["colorMulti"]) != null)  { prevFrame.color = (Color32)value; }

                            // A clipping entry still updates the carried values, but its slot
                            // stays null, so the sprite is hidden on that frame.
                            if (frame.ContainsKey("clipDepth"))
                            {
                                continue;
                            }
                            
                            // A copy is stored because prevFrame keeps changing on later frames;
                            // storing prevFrame itself would make every slot share the final
                            // values.
                            swfFrames[k] = new Frame(prevFrame);
                            if (prevFrame.depth > maxDepth)
                            {
                                maxDepth = prevFrame.depth;
                            }
                            if (prevFrame.depth < minDepth)
                            {
                                minDepth = prevFrame.depth;
                            }
                        }
                        // The first timeline of a character is named by its id alone and later
                        // ones by id, underscore and index, e.g. character 7 gives "7", "7_1" and
                        // "7_2"; Reset matches these names against descendant node names.
                        timelines.Add(new Timeline
                        {
                            name = (j == 0 ? characterIdStr : (characterIdStr + "_" + j)),
                            character = character,
                            frames = swfFrames
                        });
                    }
                }
                // The field is set from the list that gathered timelines across all characters, so
                // it ends up holding every timeline, in character order.
                this.timelines = timelines.ToArray();
            }

            /// <summary>
            /// Converts a boxed int, float or double to float; any other type gives 0.
            /// </summary>
            float GetFloat(object o)
            {
                if (o is int)
                {
                    return (int)o;
                }
                if (o is float)
                {
                    return (float)o;
                }
                if (o is double)
                {
                    return (float)(double)o;
                }
                return 0;
            }
            /// <summary>
            /// Converts a boxed int, float or double to int, truncating fractions toward zero (2.9
            /// gives 2, -2.9 gives -2); any other type gives 0.
            /// </summary>
            int GetInt(object o)
            {
                if (o is int)
                {
                    return (int)o;
                }
                if (o is float)
                {
                    return (int)(float)o;
                }
                if (o is double)
                {
                    return (int)(double)o;
                }
                return 0;
            }

            /// <summary>
            /// One resolved frame of a sprite: a translation already divided by 50, two rotation
            /// values, scale, draw depth and a multiply colour.
            /// </summary>
            public class Frame
            {
                public int depth;
                public float translateX;
                public float translateY;
                public float rotate0;
                public float rotate1;
                /// <summary>
                /// Scale starts at 1 so a timeline whose frames never set scale draws at natural
                /// size.
                /// </summary>
                public float scaleX = 1;
                public float scaleY = 1;
                public Color32 color;


                public Frame() { }
                public Frame(Frame frame)
                {
                    this.depth = frame.depth;
                    this.translateX = frame.translateX;
                    this.translateY = frame.translateY;
                    this.rotate0 = frame.rotate0;
                    this.rotate1 = frame.rotate1;
                    this.scaleX = frame.scaleX;
                    this.scaleY = frame.scaleY;
                    this.color = frame.color;
                }
            }
            /// <summary>
            /// One sprite animation: frames has one entry per frame, null where the sprite is
            /// hidden, and meshComponent stays null until Reset finds a node with a matching name.
            /// </summary>
            public class Timeline
            {
                public string name;
                public Character character;
                public MeshComponent meshComponent;
                public Frame[] frames;
            }
            public class Character
            {
                public float width;
                public float height;
                public float pivotX;
                public float pivotY;
            }
        }

        /// <summary>
        /// One keyframe: the value reached at time, plus the easing used from this keyframe to the
        /// next.
        /// </summary>
        class TimelineItem
        {
            public System.Func<float, float> easeCallback;
            public float time;
            public float value;
        }

        /// <summary>
        /// Animates one property, named by key, of the node referenced by targetId; keyframes are
        /// sorted by the order of the source list, and SetTime's search relies on their times
        /// ascending.
        /// </summary>
        class Timeline
        {
            public int targetId;
            public Node target;
            public string key;
            public System.Action<Timeline, float> updateCallback;
            /// <summary>
            /// Index of the keyframe that opens the segment holding the last time passed to
            /// SetTime; it lets later calls start searching from there.
            /// </summary>
            public int currentIndex;
            public TimelineItem[] timeline;
            /// <summary>
            /// Scratch copies of the target's transform; updateCallback edits one component of
            /// these, and SetTime writes all three back.
            /// </summary>
            public Vector3 position, rotation, scale;
            /// <summary>
            /// Snapshot taken by Play and restored when each loop completes.
            /// </summary>
            public Vector3 initialPosition, initialRotation, initialScale;
            public float initialOpacity;
            
        }

        /// <summary>
        /// Filled only in tween mode; in SWF mode it stays null and swfData is set instead.
        /// </summary>
        Timeline[] timelines;
        SwfData swfData;

        public bool HasData
        {
            get
            {
                return timelines != null || swfData != null;
            }
        }

        public bool IsSWF
        {
            get
            {
                return swfData != null;
            }
        }

        public float FrameRate
        {
            get;
            protected set;
        }

        public float TotalTime
        {
            get;
            protected set;
        }

        public int FramesCount
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reports 0 when there is no SWF data, and -1 while SWF data has not applied a frame yet.
        /// </summary>
        public int CurrentFrame
        {
            get
            {
                return swfData != null ? swfData.currentFrame : 0;
            }
        }

        /// <summary>
        /// Picks the mode from the data: an "swf" entry is loaded through the assets manager,
        /// otherwise a "timeline" table is parsed into keyframe lists.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            TotalTime   = 0;
            timelines   = null;

            string swf = data.Get<string>("swf", null);
            if (swf != null)
            {
                // When the callback gets a null table, swfData stays null and the component
                // behaves as if it had no data.
                node.player.assetsManager.Register<Hashtable>(node.scene, swf, (swfTable) => {
                    if(swfTable == null)
                    {
                        this.swfData = null;
                        return ;
                    }

                    this.swfData    = new SwfData(swfTable);
                    // Duration is the frame count over the frame rate, e.g. 48 frames at 24 per
                    // second gives 2 seconds.
                    TotalTime       = (float)this.swfData.framesCount / this.swfData.frameRate;
                    FramesCount     = this.swfData.framesCount;
                    FrameRate       = this.swfData.frameRate;
                });
            }
            else
            {
                // Expected layout: int target id, mapped to a table from property key to a list of
                // [easeName, time, value] entries.
                var timelineData = data.Get<Hashtable>("timeline");
                if (timelineData != null)
                {
                    var timelines = new List<Timeline>();
                    foreach (DictionaryEntry targetEntry in timelineData)
                    {
                        // Entries with non-int keys are skipped, so only numerically keyed targets
                        // are animated.
                        if (!(targetEntry.Key is int))
                        {
                            continue;
                        }

                        foreach (DictionaryEntry timeline in (Hashtable)targetEntry.Value)
                        {
                            ArrayList values = (ArrayList)timeline.Value;

                            var timelineItems = new TimelineItem[values.Count];
                            for (int i = 0; i < timelineItems.Length; i++)
                            {
                                ArrayList time_value = (ArrayList)values[i];
                                float time = 0, value = 0;

                                // Time and value accept int or float only; any other type,
                                // including double, leaves them at 0.
                                if (time_value[1] is int)
                                {
                                    time = (int)time_value[1];
                                }
                                else if (time_value[1] is float)
                                {
                                    time = (float)time_value[1];
                                }
                                if (time_value[2] is int)
                                {
                                    value = (int)time_value[2];
                                }
                                else if (time_value[2] is float)
                                {
                                    value = (float)time_value[2];
                                }

                                timelineItems[i] = new TimelineItem
                                {
                                    easeCallback = GetEaseFunction((string)time_value[0]),
                                    time = time,
                                    value = value
                                };

                                // TotalTime becomes the latest keyframe time across all targets
                                // and properties, e.g. keyframes ending at 1.5 and 3 give 3.
                                if (TotalTime < time)
                                {
                                    TotalTime = time;
                                }
                            }

                            // Properties with an empty keyframe list are dropped, so SetTime can
                            // always read index 0.
                            if (timelineItems.Length > 0)
                            {
                                timelines.Add(new Timeline
                                {
                                    targetId = (int)targetEntry.Key,
                                    timeline = timelineItems,
                                    key = (string)timeline.Key,
                                    updateCallback = GetUpdateCallback((string)timeline.Key)
                                });
                            }
                        }
                    }

                    this.timelines = timelines.ToArray();
                }
                // The raw table is removed from data once parsed, even when it was absent.
                data.Remove("timeline");
            }
        }

        /// <summary>
        /// Binds animation data to the current scene: tween timelines get their target node and
        /// restart at keyframe 0, and SWF timelines get their mesh.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (timelines != null)
            {
                foreach (var timeline in timelines)
                {
                    // A reference that is not a Node gives a null target.
                    timeline.target = node.project.references[timeline.targetId] as Node;
                    timeline.currentIndex = 0;

                    // A z-position track on a camera is disabled outside 3D scenes by clearing its
                    // target, which makes SetTime and Play skip it.
                    if(timeline.target.cameraComponent != null && node.scene.type != Scene.Type.Scene3D && timeline.key == "position.z")
                    {
                        timeline.target = null ;
                    }
                }
            }

            if (swfData != null)
            {
                // Maps every descendant name to a node so each sprite timeline can find its mesh
                // by name.
                var lookup = new Dictionary<string, Node>(node.children.Length);
                PopulateNodes(node, lookup);

                foreach (var spriteTimeline in swfData.timelines)
                {
                    Node sprite;
                    // Timelines with no matching node, or whose node has no mesh, keep their
                    // current meshComponent.
                    if(lookup.TryGetValue(spriteTimeline.name, out sprite) && sprite.meshComponent != null)
                    {
                        spriteTimeline.meshComponent = sprite.meshComponent ;
                    }
                }
                // Clearing the applied frame makes the next SetFrame apply even if it asks for the
                // same index as before.
                swfData.currentFrame = -1;
            }
        }

        /// <summary>
        /// Walks descendants depth-first, parent before children, and keeps the first node found
        /// for each name, so a later duplicate name never replaces an earlier one.
        /// </summary>
        void PopulateNodes(Node node, Dictionary<string, Node> nodes)
        {
            if (node != null && node.children != null)
            {
                foreach (var child in node.children)
                {
                    if (!nodes.ContainsKey(child.name))
                    {
                        nodes[child.name] = child;
                    }
                    PopulateNodes(child, nodes);
                }
            }
        }

        /// <summary>
        /// Shows time zero: the frame marker is cleared so SetFrame cannot skip frame 0 as already
        /// applied, then cleared again so the next call also writes its frame.
        /// </summary>
        void OnEnable()
        {
            if (swfData != null)
            {
                swfData.currentFrame = -1;
            }

            SetTime(0);

            if (swfData != null)
            {
                swfData.currentFrame = -1;
            }
        }

        /// <summary>
        /// Runs the whole animation once and then calls itself from the completion handler, so
        /// playback repeats with no end.
        /// </summary>
        public void Play()
        {
            // The start state is captured so that each loop can restore it before restarting.
            // SWF data has no tween timelines.
            foreach (var timeline in timelines ?? new Timeline[0])
            {
                if (timeline.target != null)
                {
                    timeline.initialPosition = timeline.target.transform.localPosition;
                    timeline.initialRotation = timeline.target.transform.localEulerAngles;
                    timeline.initialScale    = timeline.target.transform.localScale;
                    timeline.initialOpacity = timeline.target.Opacity;
                }
            }

            // The update value is multiplied by TotalTime to get a time in seconds for SetTime.
            Tween.Value(TotalTime, 0)
                .OnUpdate ((f) => {
                    SetTime(f * TotalTime);
                })
                .OnComplete (() => {
                    // Every tracked target is put back to its captured state, so the next loop
                    // starts from the same pose and opacity.
                    foreach (var timeline in timelines ?? new Timeline[0])
                    {
                        if (timeline.target != null)
                        {
                            timeline.target.transform.localPosition     = timeline.initialPosition;
                            timeline.target.transform.localEulerAngles  = timeline.initialRotation;
                            timeline.target.transform.localScale        = timeline.initialScale;
                            timeline.target.Opacity                     = timeline.initialOpacity;
                        }
                    }
                    // The restarted Play captures the state just restored.
                    Play();
                })
                .Start();
        }

        /// <summary>
        /// Moves every tween track to the given time, then, in SWF mode, converts the time to a
        /// frame index and applies that frame.
        /// </summary>
        public void SetTime(float time)
        {
            if (timelines != null)
            {
                foreach (var timeline in timelines)
                {
                    if (timeline.target == null || timeline.updateCallback == null)
                    {
                        continue;
                    }

                    // The cached keyframe and its successor are checked first, so steadily
                    // increasing times rarely need a search.
                    var start   = timeline.timeline[timeline.currentIndex];
                    var end     = (TimelineItem)null;

                    if (timeline.currentIndex != timeline.timeline.Length - 1)
                    {
                        end = timeline.timeline[timeline.currentIndex + 1];
                    }

                    //update index if needed
                    if (start.time > time || (end != null && end.time <= time)) 
                    {
                        // A time earlier than the cached keyframe restarts the search from the
                        // first keyframe.
                        if (start.time > time)
                        {
                            timeline.currentIndex = 0;
                        }
                        // Before the first keyframe the property is left untouched.
                        if (timeline.timeline[0].time > time)
                        {
                            continue;
                        }

                        // Walks forward to the segment with start.time <= time < end.time; the
                        // last keyframe has no end and always matches, so the index stays in
                        // range. With keys at 0, 1, 2 and time 1.5, index 0 fails (1 <= 1.5) and
                        // index 1 matches (2 > 1.5).
                        while (timeline.currentIndex < timeline.timeline.Length)
                        {
                            start = timeline.timeline[timeline.currentIndex];
                            end = null;
                            if (timeline.currentIndex != timeline.timeline.Length - 1)
                            {
                                end = timeline.timeline[timeline.currentIndex + 1];
                            }

                            if (start.time <= time && (end == null || end.time > time))
                            {
                                break;
                            }
                            timeline.currentIndex++;
                        }
                    }

                    // The current transform is read first so the callback changes only its own
                    // component, leaving values set by other tracks on the same target.
                    timeline.position   = timeline.target.transform.localPosition;
                    timeline.rotation   = timeline.target.transform.localEulerAngles;
                    timeline.scale      = timeline.target.transform.localScale;

                    // Past the last keyframe the final value is held.
                    if (end == null)
                    {
                        timeline.updateCallback(timeline, start.value);
                    }
                    else
                    {
                        //compute easing
                        float f = start.easeCallback((time - start.time) / (end.time - start.time));
                        // With keys at 1 (value 10) and 2 (value 20), time 1.5 and linear easing,
                        // f is 0.5 and the callback receives 15.
                        timeline.updateCallback(timeline, Mathf.Lerp(start.value, end.value, f));
                    }

                    // Checked before writing back: if this track moved the target along z, the
                    // render order manager recomputes that target's hierarchy.
                    bool zChanged = timeline.target.transform.localPosition.z != timeline.position.z;

                    timeline.target.transform.localPosition     = timeline.position;
                    timeline.target.transform.localEulerAngles  = timeline.rotation;
                    timeline.target.transform.localScale        = timeline.scale;

                    if (zChanged)
                    {
                        node.player.renderOrderManager.UpdateHierarchy(timeline.target);
                    }
                }
            }

            if (swfData != null && swfData != null)
            {
                // Frame index is the floor of time times frame rate, clamped to the valid range;
                // at 24 per second, time 0.5 gives frame 12, and with 10 frames it becomes 9.
                int frame = Mathf.Clamp(Mathf.FloorToInt(time * swfData.frameRate), 0, swfData.framesCount - 1);
                SetFrame(frame);
            }
        }

        /// <summary>
        /// Applies one SWF frame to every bound mesh, and does nothing when that frame is already
        /// the current one.
        /// </summary>
        public void SetFrame(int frame)
        {
            frame = Mathf.Clamp(frame, 0, this.FramesCount - 1);

            var swfData = this.swfData;

            if (swfData != null && swfData.currentFrame != frame)
            {
                swfData.currentFrame = frame;

                // let's update all sprite frames
                foreach (var spriteTimeline in swfData.timelines)
                {
                    var meshComponent = spriteTimeline.meshComponent;
                    if (meshComponent == null) { continue; }

                    var currentFrame = spriteTimeline.frames[frame];
                    // A null frame, from a missing or clipping entry, hides the mesh, which then
                    // keeps its last transform.
                    meshComponent.Visible = currentFrame != null;

                    if (currentFrame == null) { continue; }

                    // Draw order puts sprites above their parent, offset by depth relative to the
                    // shallowest one, e.g. minDepth 1, depth 3 and parent index 5 give 3 - 1 + 5 +
                    // 1 = 8; the render order is only updated when this changes.
                    int hierarchyIndexOverride = currentFrame.depth - swfData.minDepth + meshComponent.hieraryIndexParent + 1;
                    if (meshComponent.hierarchyIndexOverride != hierarchyIndexOverride)
                    {
                        meshComponent.hierarchyIndexOverride = hierarchyIndexOverride;
                        node.player.renderOrderManager.UpdatePosition(meshComponent);
                    }

                    // Only x and y come from the frame, so z is reset to 0 each frame.
                    meshComponent.transform.localPosition = new Vector3(currentFrame.translateX, currentFrame.translateY);

                    // Pivot comes from the character and the rest from the frame, so the mesh gets
                    // the pivot, both rotation values, scale and multiply colour together.
                    meshComponent.SetSWFProperties(
                        spriteTimeline.character.pivotX,
                        spriteTimeline.character.pivotY,
                        currentFrame.rotate0,
                        currentFrame.rotate1,
                        currentFrame.scaleX,
                        currentFrame.scaleY,
                        currentFrame.color);
                }
            }
        }

        //Timeline easing
        System.Func<float, float> GetEaseFunction(string name)
        {
            // Maps an easing name from the data to a function of segment progress; names not
            // listed here fall back to linear.
            switch (name)
            {
                case "Power0.easeNone":
                    return Tween.Ease.linear;
                case "None":
                    return easeNone;
                case "Power1.easeIn":
                    return Tween.Ease.easeInQuad;
                case "Power1.easeOut":
                    return Tween.Ease.easeOutQuad;
                case "Power1.easeInOut":
                    return Tween.Ease.easeInOutQuad;
                case "Power2.easeIn":
                    return Tween.Ease.easeInCubic;
                case "Power2.easeOut":
                    return Tween.Ease.easeOutCubic;
                case "Power2.easeInOut":
                    return Tween.Ease.easeInOutCubic;
                case "Power3.easeIn":
                    return Tween.Ease.easeInQuart;
                case "Power3.easeOut":
                    return Tween.Ease.easeOutQuart;
                case "Power3.easeInOut":
                    return Tween.Ease.easeInOutQuart;
                case "Power4.easeIn":
                    return Tween.Ease.easeInQuint;
                case "Power4.easeOut":
                    return Tween.Ease.easeOutQuint;
                case "Power4.easeInOut":
                    return Tween.Ease.easeInOutQuint;
                case "Back.easeIn":
                    return Tween.Ease.easeInBack;
                case "Back.easeOut":
                    return Tween.Ease.easeOutBack;
                case "Back.easeInOut":
                    return Tween.Ease.easeInOutBack;
                case "Elastic.easeIn":
                    return Tween.Ease.easeInElastic;
                case "Elastic.easeOut":
                    return Tween.Ease.easeOutElastic;
                case "Elastic.easeInOut":
                    return Tween.Ease.easeInOutElastic;
                case "Bounce.easeIn":
                    return Tween.Ease.easeInBounce;
                case "Bounce.easeOut":
                    return Tween.Ease.easeOutBounce;
                case "Bounce.easeInOut":
                    return Tween.Ease.easeInOutBounce;
                case "Circ.easeIn":
                    return Tween.Ease.easeInCirc;
                case "Circ.easeOut":
                    return Tween.Ease.easeOutCirc;
                case "Circ.easeInOut":
                    return Tween.Ease.easeInOutCirc;
                case "Expo.easeIn":
                    return Tween.Ease.easeInExpo;
                case "Expo.easeOut":
                    return Tween.Ease.easeOutExpo;
                case "Expo.easeInOut":
                    return Tween.Ease.easeInOutExpo;
                case "Sine.easeIn":
                    return Tween.Ease.easeInSine;
                case "Sine.easeOut":
                    return Tween.Ease.easeOutSine;
                case "Sine.easeInOut":
                    return Tween.Ease.easeInOutSine;
            }
            return Tween.Ease.linear;
        }

        /// <summary>
        /// Always returns 0, so the interpolation stays at the segment's start value until the next
        /// keyframe is reached, giving a step.
        /// </summary>
        float easeNone(float f)
        {
            return 0;
        }

        System.Action<Timeline, float> GetUpdateCallback(string key)
        {
            // Returns a setter that writes the interpolated value into one component of the
            // track's scratch position, rotation or scale, or straight into opacity.
            switch (key)
            {
                case "position.x":
                    return (Timeline t, float f)  => { t.position.x = f; };
                case "position.y":
                    return (Timeline t, float f)  => { t.position.y = f; };
                case "position.z":
                    return (Timeline t, float f)  => { t.position.z = f; };
                case "rotation.x":
                    // The data gives rotations in radians; 57.29578 is 180 divided by pi,
                    // converting them to the degrees used by localEulerAngles.
                    return (Timeline t, float f)  => { t.rotation.x = f * 57.29578f;};
                case "rotation.y":
                    return (Timeline t, float f)  => { t.rotation.y = f * 57.29578f;};
                case "rotation.z":
                    return (Timeline t, float f)  => { t.rotation.z = f * 57.29578f;};
                case "scale.x":
                    return (Timeline t, float f)  => { t.scale.x = f; };
                case "scale.y":
                    return (Timeline t, float f)  => { t.scale.y = f; };
                case "scale.z":
                    return (Timeline t, float f)  => { t.scale.z = f; };

                case "_opacity":
                    // Opacity is applied directly to the target, not through the scratch
                    // transform, after its default opacity is set to 1.
                    return (Timeline t, float f) => { t.target.DefaultOpacity = 1; t.target.Opacity = f;};
                default:
                    // Unknown keys get a setter that does nothing, so those tracks still advance
                    // but change nothing.
                    return (Timeline t, float f) => {};
            }
        }
    }

}
