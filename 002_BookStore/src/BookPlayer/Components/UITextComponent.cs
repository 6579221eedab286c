/*
 * Renders one block of localized text and an optional nine-piece background as a single
 * two-submesh mesh, and lets the user scroll it vertically by dragging, with inertia and a springy
 * return past either end. Initialize reads sizes, padding, font sizes and alignment from node
 * data. CreateMesh lays the text out with a TextGenerator, appends the background quads,
 * recomputes the scroll range and reapplies the current progress. SetProgress turns progress into
 * a vertical offset that SetScrollPosition applies to the text vertices, while Update drives
 * inertia, re-clipping and the clip-fade easing each frame. Setting IsExpanded fades out, swaps to
 * the expanded layout and children, rebuilds and fades back in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections;
using System.Collections.Generic;

using BookPlayer.UI;

namespace BookPlayer.Components {

public class UITextComponent : MeshComponent, ITextTrack, IBeginDragHandler, IEndDragHandler, IDragHandler {

	/// <summary>
	/// onCollapse and onExpand fire at the midpoint of an expand transition, after the layout swap
	/// and rebuild; onCompleteAnimation fires once the fade-in has finished.
	/// </summary>
	public event System.Action onCollapse;
	public event System.Action onExpand;
	public event System.Action onCompleteAnimation;

	/// <summary>
	/// Stays empty when the "content" data is neither a string nor a Hashtable.
	/// </summary>
	private string text = string.Empty;
	private Font font;
	private TextAnchor textAnchor;

	private float expandSpeed;
	private bool roundedCorners;

	/// <summary>
	/// A value of -1 means no size has been chosen yet. For dynamic fonts, CreateMesh replaces it
	/// with the current layout's base size, so the increase and decrease steps start from that
	/// size.
	/// </summary>
	private int customFontSize;
	private int fontSize;
	private int fontSizeMin;
	private int fontSizeMax;
	private int fontSizeStep;

	private bool hasBackground;
	private Color32 backgroundColor;

	/// <summary>
	/// With padding read as (x, y, z, w), extents is size minus (y + w) across and minus (x + z)
	/// down, and deltaPosition shifts the text by half the padding difference. Example: size (200,
	/// 100) and padding data (1, 0, 1, 0) × 14 give extents (200, 72) and delta (0, 0).
	/// </summary>
	private Vector2 size;
	private Vector2 extents;
	private Vector2 deltaPosition;
	private Vector4 padding;

	/// <summary>
	/// Snapshot of the unscrolled vertex positions, taken at the end of CreateMesh.
	/// SetScrollPosition always offsets from this snapshot, so repeated scrolls do not accumulate.
	/// </summary>
	private Vector3[] initialVertices;

	/// <summary>
	/// UpdateScrollVisibility shows or hides these buttons, and SetProgress keeps their position in
	/// step with the text.
	/// </summary>
	public ScrollButtonComponent scrollButton;
	public ScrollButtonComponent expandedScrollButton;

	private int expandFontSize;
	private int expandFontSizeMin;
	private int expandFontSizeMax;
	private int expandFontSizeStep;

	private bool hasExpandBackground;
	private Vector4 expandPadding;
	private Vector2 expandPosition;
	private Vector2 expandSize;

	private Vector2 expandExtents;
	private Vector2 expandDeltaPosition;

	/// <summary>
	/// Update compares these against the current position and scale to decide between a full
	/// rebuild and a re-clip.
	/// </summary>
	private Vector3 savedPosition;
	private Vector3 savedScale;

	/// <summary>
	/// Backing field for IsExpanded. Initialize writes it directly, which bypasses the fade
	/// transition.
	/// </summary>
	private bool isExpanded;

	/// <summary>
	/// Progress 0 maps to scroll offset minValue and 1 to maxValue. A drag can push it outside [0,
	/// 1], and Update then eases it back.
	/// </summary>
	public float progress { get; private set; }
	public bool isActive { get; private set; }

	public Font GetFont() {
		return font;
	}

	/// <summary>
	/// The component is registered with FontUpdateTracker in OnEnable. If it has already been
	/// destroyed, the Unity bool check fails and it unregisters itself. Otherwise the layout cache
	/// is invalidated and the mesh is rebuilt, so the glyph data comes from the current font
	/// texture.
	/// </summary>
	public void FontTextureChanged() {
		if (!this) {
			FontUpdateTracker.UntrackText(this);
			return;
		}
		cachedTextGenerator.Invalidate();
		CreateMesh();
	}

	public bool IsExpanded {
		set {
			// Ignored when the value is unchanged or while inactive, which includes the middle of
			// a transition. The existing fade tween is stopped so that two transitions never run
			// together.
			if (isExpanded == value || !isActive) return;
			isActive = false;
			Tween.Stop(this, "fade");
			Tween.Value(expandSpeed / 2f, 0f).From(node.Opacity).To(0f).OnUpdate((float f) => {
			    node.Opacity = f;
			}).OnComplete(() => {
				isActive = false;
				isExpanded = value;
				// Visible = !flag ^ isExpanded. Children flagged ui_text_expanded are therefore
				// shown only in the expanded state, and unflagged children only in the collapsed
				// state. Example: flag true, expanded true gives false ^ true = true.
				foreach (Node child in node.children) {
					child.Visible = !child.data.Get<bool>("ui_text_expanded", false) ^ isExpanded;
					if (child.Visible) child.Opacity = 1f;
				}
				// Resetting the custom size lets the new layout start from its own base font size.
				customFontSize = -1;
				CreateMesh();
				// Forcing the update reapplies the stored progress against the scroll range that
				// the rebuild just recomputed.
				SetProgress(progress, true);
				if (!isExpanded && onCollapse != null) onCollapse();
				if (isExpanded && onExpand != null) onExpand();
				Tween.Value(expandSpeed / 2f, 0f).From(0f).To(1f).OnUpdate((float f2) => {
				    node.Opacity = f2;
				}).OnFinal(() => {
					scrolling = false;
					speed = 0f;
					isActive = true;
					if (onCompleteAnimation != null) onCompleteAnimation();
				}).Target(this).Tags("fade").Start();
			}).Target(this).Tags("fade").OnFinal(() => {
				isActive = true;
			}).Start();
		}
		get {
			return isExpanded;
		}
	}

	/// <summary>
	/// Steps within the current layout's size range and rebuilds only on a real change. Example:
	/// size 20, step 2, max 21 gives 21; a further call stays at 21 and does not rebuild. Before
	/// the first CreateMesh the value is -1, so the step clamps up to the minimum.
	/// </summary>
	public void IncreaseTextSize() {
		int prevCustomFontSize = customFontSize;
		if (IsExpanded) customFontSize = Mathf.Clamp(customFontSize + expandFontSizeStep, expandFontSizeMin, expandFontSizeMax);
		else customFontSize = Mathf.Clamp(customFontSize + fontSizeStep, fontSizeMin, fontSizeMax);
		if (customFontSize != prevCustomFontSize) CreateMesh();
	}

	public void DecreaseTextSize() {
		int prevCustomFontSize = customFontSize;
		if (IsExpanded) customFontSize = Mathf.Clamp(customFontSize - expandFontSizeStep, expandFontSizeMin, expandFontSizeMax);
		else customFontSize = Mathf.Clamp(customFontSize - fontSizeStep, fontSizeMin, fontSizeMax);
		if (prevCustomFontSize != customFontSize) CreateMesh();
	}

	private TextGenerator mTextCache;
	/// <summary>
	/// Created lazily and reused across rebuilds.
	/// </summary>
	private TextGenerator cachedTextGenerator {
		get { return mTextCache ?? (mTextCache = new TextGenerator()); }
	}

	/// <summary>
	/// Every field is filled from node data before the base initialization runs.
	/// </summary>
	public override void Initialize() {
		customFontSize = -1;
		backgroundColor = data.GetColor32("background_color", Color.white, defaultOpacity);
		size = data.Get<Vector2>("size");
		// Padding in the data is multiplied by 14 before use; the expanded padding below is
		// handled the same way.
		padding = data.Get<Vector4>("padding", new Vector4(0f, 0f, 0f, 0f)) * 14f;
		var content = data["content"];
		if (content is string) {
			text = (string)content;
		}
		else if (content is Hashtable) {
			Hashtable dict = (Hashtable)content;
			// Localized content uses the player's locale key when present and falls back to
			// "default" otherwise.
			if (dict.ContainsKey(node.player.locale)) text = dict.Get<string>(node.player.locale);
			else text = dict.Get<string>("default");
		}
		// The minimum defaults to the base size, the maximum to 50 and the step to 2. Example:
		// font_size 18 alone lets the text grow to 50 but never shrink below 18.
		fontSize = data.GetInt("font_size", 0);
		fontSizeMin = data.GetInt("font_size_min", fontSize);
		fontSizeMax = data.GetInt("font_size_max", 50);
		fontSizeStep = data.GetInt("font_size_step", 2);
		fontSize = Mathf.Clamp(fontSize, fontSizeMin, fontSizeMax);
		// Each expanded setting falls back to its collapsed counterpart, so an unconfigured
		// expanded layout reuses the collapsed sizes.
		expandFontSize = data.GetInt("expand_font_size", fontSize);
		expandFontSizeMin = data.GetInt("expand_font_size_min", fontSizeMin);
		expandFontSizeMax = data.GetInt("expand_font_size_max", fontSizeMax);
		expandFontSizeStep = data.GetInt("expand_font_size_step", fontSizeStep);
		expandFontSize = Mathf.Clamp(expandFontSize, expandFontSizeMin, expandFontSizeMax);
		expandPadding = data.Get<Vector4>("expand_padding", new Vector4(0f, 0f, 0f, 0f)) * 14f;
		expandPosition = data.Get<Vector2>("expand_position");
		expandSize = data.Get<Vector2>("expand_size");
		expandSpeed = data.GetFloat("expand_speed", 0f);
		roundedCorners = data.Get<bool>("rounded_corners", false);
		hasBackground = data.Get<bool>("has_background", false);
		hasExpandBackground = data.Get<bool>("has_expanded_background", false);
		// Only the upper anchors are used. Any unrecognised value falls back to UpperLeft.
		switch (data.Get<string>("text_align")) {
			case "Left": textAnchor = TextAnchor.UpperLeft; break;
			case "Center": textAnchor = TextAnchor.UpperCenter; break;
			case "Right": textAnchor = TextAnchor.UpperRight; break;
			default: textAnchor = TextAnchor.UpperLeft; break;
		}
		extents = size;
		extents.x -= padding.y + padding.w;
		extents.y -= padding.x + padding.z;
		expandExtents = expandSize;
		expandExtents.x -= expandPadding.y + expandPadding.w;
		expandExtents.y -= expandPadding.x + expandPadding.z;
		deltaPosition = new Vector2((padding.w - padding.y) / 2f, (padding.z - padding.x) / 2f);
		expandDeltaPosition = new Vector2((expandPadding.w - expandPadding.y) / 2f, (expandPadding.z - expandPadding.x) / 2f);
		// The font is matched case-insensitively by name among the player's fonts. If none matches
		// it is null, and CreateMesh then leaves the font size settings unset.
		string fontFamily = data.Get<string>("font").ToLower();
		font = System.Array.Find(node.player.fonts, delegate(Font f) {
			return f.name.ToLower() == fontFamily;
		});
		isExpanded = false;
		base.Initialize();
	}

	/// <summary>
	/// Stops any fade tweens that target this component.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		Tween.Stop(this, "fade");
	}

	/// <summary>
	/// The scroll range in local mesh units; CreateMesh recomputes it. minValue == maxValue means
	/// there is nothing to scroll.
	/// </summary>
	private float minValue;
	private float maxValue = 10f;
	private bool scrolling;
	private Vector3 pressPosition;
	private float pressProgress;
	private float prevProgress;
	private float speed;

	/// <summary>
	/// The existing collider is replaced with a BoxCollider sized from size × 0.041. The clip fade
	/// starts at the value UpdateClippingFade gives to edges the text stays inside. The state
	/// becomes active before IsExpanded is set, because the setter ignores changes while inactive.
	/// </summary>
	public override void Reset() {
		base.Reset();
		if (meshCollider != null) Destroy(meshCollider);
		meshCollider = gameObject.AddComponent<BoxCollider>();
		((BoxCollider)meshCollider).center = Vector2.zero;
		((BoxCollider)meshCollider).size = new Vector3(size.x * 0.041f, size.y * 0.041f, 0.01f);
		ColliderReferenceCount = 1;
		UpdateScrollVisibility();
		clipFadeCurrent = new Vector4(1000, 1000, 1000, 1000);
		clipFadeTarget = clipFadeCurrent;
		customFontSize = -1;
		isActive = true;
		IsExpanded = false;
		speed = 0f;
		scrolling = false;
		progress = 0f;
		SetScrollPosition(0f);
	}

	/// <summary>
	/// The mesh is rebuilt only when the component becomes visible.
	/// </summary>
	public override void UpdateVisibility(bool visible, float opacity) {
		base.UpdateVisibility(visible, opacity);
		if (visible) CreateMesh();
	}

	protected override void CreateMesh() {
		if (mesh == null) mesh = new Mesh();
		// The expanded flag selects the layout for extents, font size, offsets, background and
		// collider throughout this method.
		Vector2 extents = IsExpanded ? expandExtents : this.extents;
		float scaleFactor = 1f;
		// scaleFactor = 2.05 / zoom. The text is generated at that scale and its positions are
		// then divided by it, so glyph resolution follows the zoom while the laid-out size stays
		// fixed. Example: zoom 1 and font size 20 give a pixel size of round(41) = 41.
		if (node.scene.sceneCamera != null) scaleFactor /= node.scene.sceneCamera.Zoom;
		scaleFactor *= 2.05f;
		TextGenerationSettings settings = new TextGenerationSettings();
		settings.generationExtents = extents * scaleFactor;
		if (font != null && font.dynamic) {
			int fontSize = IsExpanded ? expandFontSize : this.fontSize;
			// A positive custom size overrides the base size and is written back, so later steps
			// build on the size actually used. Min and max resize are pinned to the same value,
			// which keeps best fit from changing it.
			if (customFontSize > 0) fontSize = customFontSize;
			int pixelFontSize = Mathf.RoundToInt(fontSize * scaleFactor);
			settings.fontSize = pixelFontSize;
			settings.resizeTextMinSize = pixelFontSize;
			settings.resizeTextMaxSize = pixelFontSize;
			customFontSize = fontSize;
		}
		settings.textAnchor = textAnchor;
		settings.alignByGeometry = true;
		settings.scaleFactor = 1f;
		settings.color = color;
		settings.font = font;
		settings.pivot = new Vector2(0.5f, 0.5f);
		settings.richText = false;
		settings.lineSpacing = 1.2f;
		settings.fontStyle = FontStyle.Normal;
		settings.resizeTextForBestFit = false;
		settings.updateBounds = false;
		settings.horizontalOverflow = HorizontalWrapMode.Wrap;
		settings.verticalOverflow = VerticalWrapMode.Overflow;
		cachedTextGenerator.Populate(text, settings);
		IList<UIVertex> verts = cachedTextGenerator.verts;
		UnityEngine.UI.VertexHelper helper = new UnityEngine.UI.VertexHelper();
		float minY = int.MaxValue;
		float maxY = int.MinValue;
		Vector3 delta = IsExpanded ? expandDeltaPosition : deltaPosition;
		// Generated vertices are copied in groups of four, and each full quad is emitted on j ==
		// 3. The loop stops four vertices short of the generated count. Each position is divided
		// by scaleFactor, shifted by delta and scaled by 0.041, and minY and maxY track the text's
		// vertical span with a 0.001 margin.
		for (int i = 0; i < verts.Count - 4; i++) {
			int j = i & 3;
			m_TempVerts[j] = verts[i];
			Vector3 position = (m_TempVerts[j].position / scaleFactor + delta) * 0.041f;
			m_TempVerts[j].position = position;
			if (maxY < position.y) maxY = position.y + 1f / 1000f;
			if (minY > position.y) minY = position.y - 1f / 1000f;
			if (j == 3) helper.AddUIVertexQuad(m_TempVerts);
		}
		// The background quads are numbered from after the text vertices. The helper receives
		// triangles only for the text quads, so these indices are collected separately.
		int vertexOffset = helper.currentVertCount;
		List<int> indices = new List<int>();
		Color32 backColor = backgroundColor;
		backColor.a = color.a;
		// The background is a 3×3 grid of nine quads (36 vertices) built on size plus 71 per axis,
		// with corner pieces 137 units square. Corner quads map onto the texture's corners, while
		// edge and centre quads sample its middle, so the corners keep their shape as the box
		// stretches.
		Vector2 backExtents = IsExpanded ? expandSize : size;
		backExtents.x += 41f + 30f;
		backExtents.y += 41f + 30f;
		float rounding = 137f;
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x, -backExtents.y) * 0.041f / 2, uv0 = new Vector2(0f, 0), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, -backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0, 0.5f), color = backColor });
		// Every background quad uses the same triangle order: 1, 0, 2 and 2, 0, 3.
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, -backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, -backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, -backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 0), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x, -backExtents.y) * 0.041f / 2, uv0 = new Vector2(1, 0), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(1, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0, 0.5f), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x, -backExtents.y + rounding) * 0.041f / 2, uv0 = new Vector2(1, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(1, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x, backExtents.y) * 0.041f / 2, uv0 = new Vector2(0, 1), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(-backExtents.x + rounding, backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(0.5f, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x, backExtents.y - rounding) * 0.041f / 2, uv0 = new Vector2(1, 0.5f), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x, backExtents.y) * 0.041f / 2, uv0 = new Vector2(1, 1), color = backColor });
		helper.AddVert(new UIVertex(){ position = new Vector3(backExtents.x - rounding, backExtents.y) * 0.041f / 2, uv0 = new Vector2(0.5f, 1), color = backColor });
		indices.Add(vertexOffset + 1);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 2);
		indices.Add(vertexOffset + 0);
		indices.Add(vertexOffset + 3);
		vertexOffset += 4;
		// With no background for this layout, its vertices stay in the mesh but no triangles
		// reference them.
		if (!(IsExpanded ? hasExpandBackground : hasBackground)) indices.Clear();
		// FillMesh puts the text triangles in submesh 0; they are moved to submesh 1 and the
		// background indices go into submesh 0. This matches materials[0] for the background and
		// materials[1] for the font.
		helper.FillMesh(mesh);
		mesh.subMeshCount = 2;
		int[] oldTris = mesh.GetTriangles(0);
		mesh.SetTriangles(indices, 0);
		mesh.SetTriangles(oldTris, 1);
		// The expanded layout moves every vertex by expandPosition plus half expandSize, with y
		// negated, and fits the collider to the expanded box.
		if (IsExpanded) {
			Vector3 offset = (expandPosition + expandSize / 2f) * 0.041f;
			offset.y = -offset.y;
			Vector3[] vertices = mesh.vertices;
			for (int i = 0; i < vertices.Length; i++)
				vertices[i] += offset;
			mesh.vertices = vertices;
			if (meshCollider != null) {
				((BoxCollider)meshCollider).center = new Vector2(offset.x, offset.y);
				((BoxCollider)meshCollider).size = new Vector3(expandSize.x * 0.041f, expandSize.y * 0.041f, 0.01f);
			}
		}
		else if (meshCollider != null) {
			((BoxCollider)meshCollider).center = Vector2.zero;
			((BoxCollider)meshCollider).size = new Vector3(backExtents.x * 0.041f, backExtents.y * 0.041f, 0.01f);
		}
		// Materials are created once. The background texture is loaded only when rounded corners
		// are on, and a "_shadow" variant is used when the data asks for it.
		if (materials == null) {
			string texture = "ui_text_background" + (data.Get<bool>("shadow") ? "_shadow" : string.Empty);
			materials = new Material[] {
				new Material(Shader.Find("BookPlayer/Default")) { mainTexture = roundedCorners ? Resources.Load<Texture2D>("Textures/" + texture) : null },
				new Material(Shader.Find("BookPlayer/Font")) { mainTexture = font != null ? font.material.mainTexture : null }
			};
		}
		// The snapshot is taken after the expanded offset, so scrolling starts from the final
		// positions.
		initialVertices = mesh.vertices;
		minValue = 0f;
		// The range is the text height minus the visible height. Example: text spanning 12 units
		// in a 200-unit extent (8.2 units) gives maxValue 3.8; text that fits gives 0, which hides
		// the scroll buttons and disables dragging.
		maxValue = Mathf.Max(maxY - minY - extents.y * 0.041f, 0f);
		if (maxValue < 0.001f) maxValue = 0f;
		SetProgress(progress, true);
		UpdateScrollVisibility();
		UpdateClipping();
	}

	/// <summary>
	/// Left empty because Reset creates the collider.
	/// </summary>
	protected override void CreateCollider() {}

	/// <summary>
	/// The font-tracker registration here is paired with the removal in OnDisable. The children are
	/// set directly because the IsExpanded setter returns early when the state is already
	/// collapsed. The current clip fade is pushed to the material immediately, so no easing happens
	/// on enable.
	/// </summary>
	protected override void OnEnable() {
		base.OnEnable();
		cachedTextGenerator.Invalidate();
		FontUpdateTracker.TrackText(this);
		CreateMesh();
		IsExpanded = false;
		foreach (Node child in node.children) {
			child.Visible = !child.data.Get<bool>("ui_text_expanded", false) ^ isExpanded;
			if (child.Visible) child.Opacity = 1f;
		}
		savedPosition = transform.position;
		UpdateClipping();
		if (materials != null && materials[0] != null) {
			clipFadeCurrent = clipFadeTarget;
			materials[1].SetVector("_ClipFade", clipFadeCurrent);
			materials[1].SetFloat("_Angle", -transform.eulerAngles.z);
		}
	}

	protected override void OnDisable() {
		FontUpdateTracker.UntrackText(this);
		base.OnDisable();
	}

	/// <summary>
	/// Builds the clip rectangle in local units from the active layout's extents and offset, adding
	/// the expanded shift when expanded. It projects the corners through the render camera and maps
	/// viewport 0..1 to -1..1 for the font material. Both axes use lossyScale.x. It does nothing
	/// until a scene camera exists.
	/// </summary>
	private void UpdateClipping() {
		if (node == null || node.scene == null || node.scene.sceneCamera == null) return;
		Vector3 extents = IsExpanded ? expandExtents : this.extents;
		Vector3 delta = IsExpanded ? expandDeltaPosition : this.deltaPosition;
		if (IsExpanded) {
			Vector3 offset = expandPosition + expandSize / 2f;
			offset.y = -offset.y;
			delta += offset;
		}
		clipRect.min = (-extents / 2f + delta) * 0.041f;
		clipRect.max = (extents / 2f + delta) * 0.041f;
		Vector3 cMin = node.scene.sceneCamera.renderCamera.WorldToViewportPoint(node.transform.position + (Vector3)clipRect.min * node.transform.lossyScale.x);
		Vector3 cMax = node.scene.sceneCamera.renderCamera.WorldToViewportPoint(node.transform.position + (Vector3)clipRect.max * node.transform.lossyScale.x);
		materials[1].SetVector("_TextClipRect", new Vector4(cMin.x * 2 - 1, cMin.y * 2 - 1, cMax.x * 2 - 1, cMax.y * 2 - 1));
		materials[1].SetFloat("_Angle", -node.transform.eulerAngles.z);
		UpdateClippingFade();
	}

	/// <summary>
	/// Each edge, in the order xMin, yMin, xMax, yMax, gets 1000 when the text stays within the
	/// clip rectangle on that side (with a 0.05 tolerance) and 15 when it extends past.
	/// </summary>
	private void UpdateClippingFade() {
		clipFadeTarget = new Vector4(
			clipRect.xMin <= textRect.xMin + 0.05f ? 1000 : 15,
			clipRect.yMin <= textRect.yMin + 0.05f ? 1000 : 15,
			clipRect.xMax >= textRect.xMax - 0.05f ? 1000 : 15,
			clipRect.yMax >= textRect.yMax - 0.05f ? 1000 : 15
		);
	}

	/// <summary>
	/// Only the text vertices are rewritten, from the snapshot plus offset. The last 36 vertices
	/// are the nine background quads and never scroll. The bounds of the moved text go to textRect,
	/// which drives the clip fade.
	/// </summary>
	private void SetScrollPosition(float offset) {
		float minX = int.MaxValue;
		float minY = int.MaxValue;
		float maxX = int.MinValue;
		float maxY = int.MinValue;
		Vector3 vertex;
		Vector3[] vertices = mesh.vertices;
		for (int i = 0; i < vertices.Length - 36; i++) {
			vertex = initialVertices[i];
			vertex.y += offset;
			vertices[i] = vertex;
			if (minX > vertex.x) minX = vertex.x;
			if (minY > vertex.y) minY = vertex.y;
			if (maxX < vertex.x) maxX = vertex.x;
			if (maxY < vertex.y) maxY = vertex.y;
		}
		mesh.vertices = vertices;
		mesh.RecalculateBounds();
		textRect.xMin = minX;
		textRect.yMin = minY;
		textRect.xMax = maxX;
		textRect.yMax = maxY;
		UpdateClippingFade();
	}

	private Rect clipRect;
	private Rect textRect;

	private Vector4 clipFadeTarget;
	private Vector4 clipFadeCurrent;

	/// <summary>
	/// Each button's parent is active only when there is a scroll range, and its panel node is
	/// forced visible at full opacity.
	/// </summary>
	public void UpdateScrollVisibility() {
		if (scrollButton != null) {
			scrollButton.transform.parent.gameObject.SetActive(minValue != maxValue);
			if (scrollButton.scrollPanel != null) {
				scrollButton.scrollPanel.node.Visible = true;
				scrollButton.scrollPanel.node.Opacity = 1f;
			}
		}
		if (expandedScrollButton != null) {
			expandedScrollButton.transform.parent.gameObject.SetActive(minValue != maxValue);
			if (expandedScrollButton.scrollPanel != null) {
				expandedScrollButton.scrollPanel.node.Visible = true;
				expandedScrollButton.scrollPanel.node.Opacity = 1f;
			}
		}
	}

	/// <summary>
	/// Changes of 0.001 or less, and any change while inactive, are ignored unless forced. The raw
	/// value is stored, but overscroll is compressed to a third before use. Example: -0.3 becomes
	/// -0.1 and 1.6 becomes 1.2, which gives an offset of (max - min) × value + min.
	/// </summary>
	public void SetProgress(float value, bool force = false) {
		if ((!isActive || Mathf.Abs(progress - value) <= 0.001f) && !force) return;
		progress = value;
		if (value < 0f) value /= 3f;
		else if (value > 1f) value = (value - 1f) / 3f + 1f;
		float scrollOffset = (maxValue - minValue) * value + minValue;
		SetScrollPosition(scrollOffset);
		if (scrollButton != null) scrollButton.SetProgress(value);
		if (expandedScrollButton != null) expandedScrollButton.SetProgress(value);
	}

	/// <summary>
	/// A drag starts only when there is something to scroll, which also keeps OnDrag from dividing
	/// by a zero range.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData) {
		if (minValue == maxValue || !isActive) return;
		pressPosition = transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
		pressProgress = progress;
		prevProgress = progress;
		scrolling = true;
	}

	public void OnDrag(PointerEventData eventData) {
		if (!scrolling || node.scene.sceneCamera == null || !isActive) return;
		Vector3 localPoint = transform.parent.InverseTransformPoint(node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(eventData.position));
		Vector3 dragDelta = localPoint - pressPosition;
		// The drag is projected onto the component's rotated vertical axis. At 0° this is the raw
		// dy. Example: dragging up by 1 unit over a range of 4 adds 0.25 progress. The offset is
		// added to y, so the text follows the pointer.
		float angle = -transform.eulerAngles.z * Mathf.Deg2Rad;
		float dragDistance = dragDelta.x * Mathf.Sin(angle) + dragDelta.y * Mathf.Cos(angle);
		float progressDelta  = dragDistance / (maxValue - minValue);
		SetProgress(pressProgress + progressDelta);
	}

	public void OnEndDrag(PointerEventData eventData) {
		scrolling = false;
	}

	/// <summary>
	/// Clipping is recomputed every frame. A lossyScale change also rebuilds the mesh, and any
	/// tracked change updates the saved values.
	/// </summary>
	private void Update() {
		if (!isActive) return;
		UpdateClipping();
		Vector3 cameraPosition = transform.position + node.scene.sceneCamera.transform.position;
		cameraPosition.z += node.scene.sceneCamera.Zoom;
		Vector3 cameraScale = transform.lossyScale;
		if (cameraPosition != savedPosition || cameraScale != savedScale) {
			if (cameraScale != savedScale) CreateMesh();
			else UpdateClipping();
			savedPosition = cameraPosition;
			savedScale = cameraScale;
		}
		// While dragging, speed is a smoothed per-frame change in progress. After release, speed
		// decays by 5% per frame. Past either end, the value is pulled back by a deltaTime × 10
		// fraction and speed is damped further. Example: -0.2 with deltaTime 0.016 gives -0.168.
		if (scrolling) {
			speed = Mathf.Lerp(speed, progress - prevProgress, 0.5f);
			prevProgress = progress;
		}
		else {
			speed *= 0.95f;
			float value = progress + speed;
			if (value < 0f) {
				value += -value * Mathf.Clamp01(Time.deltaTime * 10f);
				speed *= 0.9f;
			}
			else if (value > 1f) {
				value -= (value - 1f) * Mathf.Clamp01(Time.deltaTime * 10f);
				speed *= 0.9f;
			}
			if (value != progress) SetProgress(value);
			if (Mathf.Abs(speed) < 0.001f) speed = 0f;
		}
		// The clip fade eases toward its target at deltaTime × 25 per frame and is pushed to the
		// font material.
		if (clipFadeTarget != clipFadeCurrent) {
			clipFadeCurrent = Vector4.Lerp(clipFadeCurrent, clipFadeTarget, Mathf.Clamp01(Time.deltaTime * 25f));
			materials[1].SetVector("_ClipFade", clipFadeCurrent);
		}
	}

	/// <summary>
	/// Reused buffer for one quad, to avoid allocating per glyph.
	/// </summary>
	private readonly UIVertex[] m_TempVerts = new UIVertex[4];
}

}
