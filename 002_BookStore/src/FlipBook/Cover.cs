/*
 * Builds and animates a procedural book in Unity: a cover mesh made of two bevelled boards and a
 * curved spine, a pages mesh holding the edge block and the two visible page surfaces, a
 * separately rendered page that curls while it flips, and two trigger colliders that follow the
 * open pages. Update turns the public progress values into geometry in two passes. The cover pass
 * rotates the boards and re-arcs the spine, leaving anchor points (left0, left1, left2, right0,
 * right1, right2) that the pages pass then uses to steer the page curves. Both passes create
 * triangles and UVs only on their first run and afterwards just rewrite vertex positions; the page
 * curves also feed the flip grids, the collider strips and bookCenter. Awake must run before
 * Update, since it creates every renderer, filter, collider and material instance Update touches.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlipBook {

/// <summary>
/// Awake dereferences every serialized reference (the three material arrays, coverShadow, shadow,
/// coverGameObject, leftPageGo, rightPageGo, pagesGo, flippingPageGo), so all must be assigned
/// before the component wakes; it also adds MeshRenderer, MeshFilter or MeshCollider components to
/// those GameObjects.
/// </summary>
public class Cover : MonoBehaviour {
	/// <summary>
	/// Update clamps this to [-1,1]. A negative value turns the right board (x from 0.25 to 3.4)
	/// and a positive value turns the left board; a magnitude of 1 is a 180 degree turn, because
	/// the board is rotated twice by progress*90 degrees.
	/// </summary>
	[Range(-1,1)] public float progress = 0;
	/// <summary>
	/// Read as RevealProgress after Clamp01. It slides the start of both visible page curves from
	/// left1 (at 0) to right1 (at 1) and moves the 0.5-unit lift of the page stacks from the right
	/// stack to the left one.
	/// </summary>
	[Range( 0,1)] public float bookProgress = 0;
	/// <summary>
	/// At exactly 0 or 1 the flipping page and its shadow are hidden and the page colliders are
	/// refreshed; any other value shows the page and curls it.
	/// </summary>
	[Range( 0,1)] public float pagesProgress = 0;
	/// <summary>
	/// In degrees. The fold-line tilt moves from 180 toward this value for right2left flips, and
	/// toward 360 minus it for left2right flips.
	/// </summary>
	public float flipAngle = 210;

	public enum FlipSide { left2right, right2left }

	public FlipSide flipSide = FlipSide.left2right;

	public Material[] coverMaterials;
	public Material[] pagesMaterials;
	public Material[] flippingPageMaterials;
	/// <summary>
	/// Copies of the serialized arrays made in Awake and destroyed in OnDestroy. After replacing
	/// entries in the pages or flipping-page arrays, set materialsChanged so the next Update
	/// reassigns them to their renderers.
	/// </summary>
	[System.NonSerialized] public Material[] coverMaterialsInstance;
	[System.NonSerialized] public Material[] pagesMaterialsInstance;
	[System.NonSerialized] public Material[] flippingPageMaterialsInstance;

	public Transform coverShadow;
	public Transform shadow;

	public GameObject coverGameObject;
	public GameObject leftPageGo, rightPageGo;
	public GameObject pagesGo;
	public GameObject flippingPageGo;
	private Renderer pagesRenderer, flippingPageRenderer, contentsCurrentRenderer, contentsSelectedRenderer, shadowRenderer;

	private Mesh mesh;
	private Mesh pagesMesh;
	private Mesh flippingPageMesh;

	private Mesh contentsCurrentMesh;
	private Mesh contentsSelectedMesh;

	private Mesh leftPageMesh, rightPageMesh;

	private MeshCollider leftPageCollider, rightPageCollider;

	/// <summary>
	/// Starts true so that the first Update runs the cover pass and the pages pass in the same
	/// frame. The order matters: the cover pass adds its submeshes to the shared list before the
	/// pages pass clears that list and later sets it to null. Setting it true again forces both
	/// passes; Update resets it at the end.
	/// </summary>
	[System.NonSerialized] public bool changed = true;
	/// <summary>
	/// Also defeats the early return in Update. It is cleared once the instances have been
	/// reassigned to the renderers.
	/// </summary>
	[System.NonSerialized] public bool materialsChanged = false;
	/// <summary>
	/// Only read while materialsChanged is set; it then activates the flipping page and shadow
	/// objects once and clears itself.
	/// </summary>
	[System.NonSerialized] public bool activateFlippingPages = false;
	/// <summary>
	/// The front copy of the flipping page occupies 0..440 and the back copy 441..881. Both copies
	/// hold the same positions so that each side can carry its own triangles and UVs.
	/// </summary>
	private Vector3[] verts = new Vector3[2*21*21];
	/// <summary>
	/// Written only on the first pages pass and set to null afterwards, because the mesh keeps the
	/// UVs it was given.
	/// </summary>
	private Vector2[] fuvs = new Vector2[2*21*21];
	/// <summary>
	/// Degrees; it is 0 while the outer edge of the flipping page stands vertical in XY.
	/// </summary>
	[System.NonSerialized] public float flipPageAngle = 0;
	/// <summary>
	/// 80 vertices: four board faces of 8 (outer rectangle plus inset inner rectangle) and six
	/// spine rings of 8.
	/// </summary>
	private Vector3[] verticesCover = new Vector3[16+64];
	private Vector2[] uvsCover = new Vector2[16+64];
	[System.NonSerialized] public Vector3 bookCenter = Vector3.zero;
	/// <summary>
	/// Middle vertex (row 10) of the outer column of the flipping page, taken after the curl.
	/// </summary>
	[System.NonSerialized] public Vector3 flipPageCornerCenter = Vector3.zero;
	/// <summary>
	/// Reset to flat positions at the start of every cover pass and turned with the moving board.
	/// The pages pass then reads left1/right1 as the start points of the stack curves, left0/right0
	/// as their steering targets, and left2/right2 as the ends of the spine arc.
	/// </summary>
	[System.NonSerialized] public Vector3 left0, left1, left2, right0, right1, right2;
	/// <summary>
	/// 21 page points times top and bottom; this buffer is refilled for the left collider and then
	/// for the right one.
	/// </summary>
	private Vector3[] verticesPagesProgress = new Vector3[21*2];
	/// <summary>
	/// Four 44-vertex strips (left stack, left page, right stack, right page), then the 441-vertex
	/// left page grid, then the 441-vertex right page grid.
	/// </summary>
	private Vector3[] vertices = new Vector3[4*44+2*21*21];
	private Vector2[] uvs = new Vector2[4*44+2*21*21];
	private bool firstTime = true;
	private bool pagesFirstTime = true;
	/// <summary>
	/// Shared by both passes during the first Update: cover submeshes are built here first, then
	/// the list is cleared and refilled for the pages mesh.
	/// </summary>
	private List<int[]> submeshes = new List<int[]>(4);

	private Vector3[] leftPagePoints = new Vector3[21];
	private Vector3[] rightPagePoints = new Vector3[21];
	/// <summary>
	/// Indexed [column,row]. The flip step overwrites the grid of the flipping side in place, so
	/// both grids are rebuilt from the page points before each curl.
	/// </summary>
	private Vector3[,] leftXY = new Vector3[21,21];
	private Vector3[,] rightXY = new Vector3[21,21];

	/// <summary>
	/// Sentinels outside the valid ranges, so the first comparisons in Update always count as a
	/// change.
	/// </summary>
	private float prevProgress = -999;
	private float prevBookProgress = -1;
	private float prevCoverProgress = -999;
	private float prevPagesProgress = -999;

	const float PAGE_WIDTH = 3;
	const float PAGE_HEIGHT = 4.5f;
	const float THICKNESS = 0.5f;

	const float COVER_THICKNESS = 0.03f;
	const float COVER_SCALE = 1.05f;
	const float COVER_ROUNDNESS = 0.01f;
	const float COVER_MIN_RAD = 0.3f;
	const float COVER_MAX_RAD = 5;

	const int COLUMNS = 20;
	const int ROWS = 20;
	/// <summary>
	/// 21 * 21 = 441 vertices per page grid; also the offset from a front copy to its back copy.
	/// </summary>
	const int ALL_ROWS = (ROWS + 1) * (1 + COLUMNS);

	/// <summary>
	/// Recomputes the bounds of the left collider mesh from its current vertices and sets its
	/// collider to convex.
	/// </summary>
	public void UpdateLeftPageCollider() {
		leftPageMesh.RecalculateBounds();
		leftPageCollider.convex = true;
	}

	public void UpdateRightPageCollider() {
		rightPageMesh.RecalculateBounds();
		rightPageCollider.convex = true;
	}

	/// <summary>
	/// Material instances are made first so that the renderers created below point at per-book
	/// copies; edits to those copies leave the source materials untouched.
	/// </summary>
	void Awake() {
		coverMaterialsInstance = new Material[coverMaterials.Length];
		for (int i=0; i<coverMaterialsInstance.Length; ++i) {
			coverMaterialsInstance[i] = new Material(coverMaterials[i]);
		}

		pagesMaterialsInstance = new Material[pagesMaterials.Length];
		for (int i=0; i<pagesMaterialsInstance.Length; ++i) {
			pagesMaterialsInstance[i] = new Material(pagesMaterials[i]);
		}

		flippingPageMaterialsInstance = new Material[flippingPageMaterials.Length];
		for (int i=0; i<flippingPageMaterialsInstance.Length; ++i) {
			flippingPageMaterialsInstance[i] = new Material(flippingPageMaterials[i]);
		}

		coverGameObject.AddComponent<MeshRenderer>().sharedMaterials = coverMaterialsInstance;
		coverShadow.GetComponent<Renderer>().enabled = true;

		pagesRenderer = pagesGo.AddComponent<MeshRenderer>();
		pagesRenderer.sharedMaterials = pagesMaterialsInstance;
		shadowRenderer = shadow.GetComponent<Renderer>();

		flippingPageRenderer = flippingPageGo.AddComponent<MeshRenderer>();
		flippingPageRenderer.sharedMaterials = flippingPageMaterialsInstance;

		// Queue 2800 lies between Unity's AlphaTest (2450) and Transparent (3000) ranges. This is
		// set on the shadow renderer's shared material, so every renderer using that material sees
		// it.
		shadowRenderer.sharedMaterial.renderQueue = 2800;

		// MeshFilter.mesh hands back a per-object mesh instance; MarkDynamic tells Unity its
		// vertices will be rewritten often.
		mesh = coverGameObject.AddComponent<MeshFilter>().mesh;
		mesh.MarkDynamic();


		pagesMesh = pagesGo.AddComponent<MeshFilter>().mesh;
		pagesMesh.MarkDynamic();

		flippingPageMesh = flippingPageGo.AddComponent<MeshFilter>().mesh;
		flippingPageMesh.MarkDynamic();

		leftPageMesh = new Mesh();
		rightPageMesh = new Mesh();
		leftPageCollider = leftPageGo.AddComponent<MeshCollider>();
		// Unity only lets a MeshCollider act as a trigger when it is convex. Both collider meshes
		// start empty and get vertices from Update.
		leftPageCollider.convex = true;
		leftPageCollider.isTrigger = true;
		leftPageCollider.sharedMesh = leftPageMesh;
		rightPageCollider = rightPageGo.AddComponent<MeshCollider>();
		rightPageCollider.convex = true;
		rightPageCollider.isTrigger = true;
		rightPageCollider.sharedMesh = rightPageMesh;
	}

	/// <summary>
	/// Releases what Awake created: the material copies, the two collider meshes and the three
	/// per-object mesh instances. Each array is set to null so that a repeated call does not touch
	/// it again.
	/// </summary>
	void OnDestroy() {
		if (coverMaterialsInstance != null) {
			foreach (Material m in coverMaterialsInstance) {
				Destroy(m);
			}
			coverMaterialsInstance = null;
		}
		if (pagesMaterialsInstance != null) {
			foreach (Material m in pagesMaterialsInstance) {
				Destroy(m);
			}
			pagesMaterialsInstance = null;
		}
		if (flippingPageMaterialsInstance != null) {
			foreach (Material m in flippingPageMaterialsInstance) {
				Destroy(m);
			}
			flippingPageMaterialsInstance = null;
		}

		if (leftPageMesh != null) {
			Destroy(leftPageMesh);
			leftPageMesh = null;
		}
		if (rightPageMesh != null) {
			Destroy(rightPageMesh);
			rightPageMesh = null;
		}
		// The per-object mesh instances that Awake took from the MeshFilters.
		Destroy(mesh);
		Destroy(pagesMesh);
		Destroy(flippingPageMesh);
	}

	/// <summary>
	/// Two passes share the local k and center. The cover pass runs only when progress changed or
	/// changed is set. The pages pass runs when any progress value, changed or materialsChanged
	/// differs since its last run.
	/// </summary>
	void Update() {
		int k = 0;
		Vector3 center = Vector3.zero;

		if (prevProgress != progress || changed) {
			progress = Mathf.Clamp(progress, -1, 1);
			prevProgress = progress;

			// The half angle: each board is rotated twice by a. For example, progress 0.5 gives a
			// = PI/4 and a 90 degree total turn.
			float a = progress * Mathf.PI/2;
			float cos = Mathf.Cos(a);
			float sin = Mathf.Sin(a);

			// At progress 1, sin is 1, so shadowOffsetX is clamp(1.09) = 1; the cover shadow then
			// shrinks to half width and moves to x = 1.75.
			float shadowOffsetX = Mathf.Clamp(sin * 1.09f, -1,1);
			coverShadow.localScale = new Vector3(Mathf.Lerp(1,0.5f,Mathf.Abs(shadowOffsetX)), 0.73f, 1);
			coverShadow.localPosition = new Vector3(shadowOffsetX*1.75f, 0, 0.02f);

			// Before the posX shift, a board spans x from sideThickness (0.25) to sideHalfWidth
			// (3.4) and y over ±2.3625. jointWidth insets the inner rectangle in x and y so that
			// the faces bevel toward it.
			float sideHalfWidth  = 3.4f;
			float sideHalfHeight = 2.3625f;
			float sideThickness  = 0.25f;
			float jointWidth     = 0.0315f;

			float innerSideHalfWidth  = sideHalfWidth  - jointWidth;
			float innerSideHalfHeight = sideHalfHeight - jointWidth;
			float innerSideThickness  = sideThickness  + jointWidth;

			// The anchors are restored to their flat positions every pass, so RotateSide always
			// turns them from the same starting point rather than adding rotations frame after
			// frame.
			left0  = new Vector3(-3.25f,     0,       -0.03f);
			left1  = new Vector3(-0.25f,     0,       -0.03f);
			left2  = new Vector3(-0.25f,     0,       -0.015f);
			right0 = new Vector3(3.25f,     0,       -0.03f);
			right1 = new Vector3(0.25f,     0,       -0.03f);
			right2 = new Vector3(0.25f,     0,       -0.015f);

			// Only the first pass collects triangles; later passes reuse the triangle lists
			// already on the mesh.
			if (firstTime)
				submeshes.Clear();
			// m picks one of a board's two faces. Both faces share the outer rectangle at z =
			// -0.015. Their inner rectangles sit at z = 0 and z = -0.03, and coverSign flips the
			// vertex order and the UV corners between the two faces.
			for (int m=-1; m<=1; m+=2) {
				float outerZ = -COVER_THICKNESS * 0.5f;
				float innerZ = (m == -1) ? 0 : -COVER_THICKNESS;
				float coverSign = (m == -1) ? -1 : 1;
				for (int n=-1; n<=1; n+=2) {
					// n = -1 shifts the board by -(3.4 + 0.25), which places the left board over x
					// from -3.4 to -0.25; n = 1 leaves the right board at 0.25..3.4.
					float posX = (n == -1) ? -(sideHalfWidth + sideThickness) : 0;
					int vertsStart = k;

					uvsCover[k] = new Vector2(coverSign == -1 ? 0 : 1,   coverSign == -1 ? 0 : 1);
					verticesCover[k++] = new Vector3(posX + sideHalfWidth, coverSign * sideHalfHeight, outerZ);

					uvsCover[k] = new Vector2(coverSign == -1 ? 1 : 0,   coverSign == -1 ? 0 : 1);
					verticesCover[k++] = new Vector3(posX + sideThickness, coverSign * sideHalfHeight, outerZ);

					uvsCover[k] = new Vector2(coverSign == -1 ? 1 : 0,   coverSign == -1 ? 1 : 0);
					verticesCover[k++] = new Vector3(posX + sideThickness, -coverSign * sideHalfHeight, outerZ);

					uvsCover[k] = new Vector2(coverSign == -1 ? 0 : 1,   coverSign == -1 ? 1 : 0);
					verticesCover[k++] = new Vector3(posX + sideHalfWidth, -coverSign * sideHalfHeight, outerZ);

					// The inner rectangle maps to UVs inset by COVER_ROUNDNESS (0.01) and 0.99, so
					// the bevel strip takes the outermost 1% of the texture.
					uvsCover[k] = new Vector2(coverSign == -1 ? COVER_ROUNDNESS : 0.99f, coverSign == -1 ? COVER_ROUNDNESS : 0.99f);
					verticesCover[k++] = new Vector3(posX + innerSideHalfWidth, coverSign * innerSideHalfHeight, innerZ);

					uvsCover[k] = new Vector2(coverSign == -1 ? 0.99f : COVER_ROUNDNESS, coverSign == -1 ? COVER_ROUNDNESS : 0.99f);
					verticesCover[k++] = new Vector3(posX + innerSideThickness, coverSign * innerSideHalfHeight, innerZ);

					uvsCover[k] = new Vector2(coverSign == -1 ? 0.99f : COVER_ROUNDNESS, coverSign == -1 ? 0.99f : COVER_ROUNDNESS);
					verticesCover[k++] = new Vector3(posX + innerSideThickness, -coverSign * innerSideHalfHeight, innerZ);

					uvsCover[k] = new Vector2(coverSign == -1 ? COVER_ROUNDNESS : 0.99f, coverSign == -1 ? 0.99f : COVER_ROUNDNESS);
					verticesCover[k++] = new Vector3(posX + innerSideHalfWidth, -coverSign * innerSideHalfHeight, innerZ);

					// Only the board on the side the sign of progress selects is turned; at
					// progress 0 neither board moves and center stays at the origin.
					if ((progress < 0 && n == 1) || (progress > 0 && n == -1)) {
						Vector3 pivot = new Vector3(n * -0.25f, 0, -0.03f);
						center = pivot;
						RotateSide(m, n, vertsStart, k, pivot, cos, sin);

						// The second pivot is the opposite spine edge, carried along by the first
						// rotation. Turning about it again doubles the angle, and center becomes
						// the midpoint of the two pivots, which seeds the spine arc.
						pivot = RotateXZ(new Vector3(n * 0.25f, 0, -0.03f), pivot, cos, sin);
						center = (pivot + center) / 2;
						RotateSide(m, n, vertsStart, k, pivot, cos, sin);
					}

					// Five quads per face: the inner rectangle plus four bevel strips joining it
					// to the outer rectangle, indexed relative to vertsStart.
					if (firstTime) {
						submeshes.Add(new int[] {
							vertsStart+4, vertsStart+7, vertsStart+5,   vertsStart+7, vertsStart+6, vertsStart+5,
							vertsStart,   vertsStart+4, vertsStart+1,   vertsStart+1, vertsStart+4, vertsStart+5,
							vertsStart+5, vertsStart+2, vertsStart+1,   vertsStart+5, vertsStart+6, vertsStart+2,
							vertsStart+7, vertsStart+2, vertsStart+6,   vertsStart+7, vertsStart+3, vertsStart+2,
							vertsStart,   vertsStart+3, vertsStart+4,   vertsStart+4, vertsStart+3, vertsStart+7
						});
					}
				}
			}

			// Moves center away from the boards by a distance running from COVER_MAX_RAD (5) when
			// the book is flat to COVER_MIN_RAD (0.3) when a board is fully turned. For example,
			// at progress 0 the center lands at (0,0,-5), which gives a near-flat spine of radius
			// about 4.99.
			center += new Vector3(Mathf.Cos(a-Mathf.PI/2) * 1, 0, Mathf.Sin(a-Mathf.PI/2) * 1) * Mathf.Lerp(COVER_MIN_RAD, COVER_MAX_RAD, Mathf.Pow(1-Mathf.Abs(progress), 2));

			// The arc runs between left2 and right2 around center; both anchors may have been
			// rotated above.
			float radius = Vector3.Distance(center, left2);
			float ang0 = Mathf.Atan2(left2.z - center.z, left2.x - center.x);
			float ang1 = Mathf.Atan2(right2.z - center.z, right2.x - center.x);
			// Atan2 results lie in (-PI, PI], so endpoints on either side of the ±PI seam look far
			// apart. Adding 2PI to the negative one brings them together. For example, 3.0 and
			// -3.0 become 3.0 and 3.28.
			if (Mathf.Abs(ang0 - ang1) > Mathf.PI/2) {
				if (ang0 < 0) ang0 += Mathf.PI * 2;
				if (ang1 < 0) ang1 += Mathf.PI * 2;
			}
			if (ang0 > ang1) {
				float ang = ang0; ang0 = ang1; ang1 = ang;
			}
			float angle = ang0;
			// Five arc segments give six rings of 8 vertices.
			float delta = (ang1 - ang0)/5;
			int numQuads = 0;
			int[] spineTriangles = null;
			if (firstTime) {
				spineTriangles = new int[36*5];
			}
			for (int i=0; i<=5; ++i) {
				Vector3 dir = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
				// Thickness tapers to 0 on the end rings so that the spine closes onto the board
				// edges at left2/right2.
				float thick = (i == 0 || i == 5) ? 0 : COVER_THICKNESS*0.5f;

				int vertsStart = k;

				// Vertices 0/1 and 4/5 share a position but take u offset by 0.5, so the inner
				// side of the spine (radius minus thick) samples the left half of the texture and
				// the outer side (radius plus thick) the right half.
				verticesCover[k] = center + dir * radius + new Vector3(0, -sideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f, 0);

				verticesCover[k] = center + dir * radius + new Vector3(0, -sideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f + 0.5f, 0);

				verticesCover[k] = center + dir * (radius-thick) + new Vector3(0, -innerSideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f, COVER_ROUNDNESS);

				verticesCover[k] = center + dir * (radius-thick) + new Vector3(0, innerSideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f, 0.99f);

				verticesCover[k] = center + dir * radius + new Vector3(0, sideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f, 1);

				verticesCover[k] = center + dir * radius + new Vector3(0, sideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f + 0.5f, 1);

				verticesCover[k] = center + dir * (radius+thick) + new Vector3(0, innerSideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f + 0.5f, 0.99f);

				verticesCover[k] = center + dir * (radius+thick) + new Vector3(0, -innerSideHalfHeight, 0);
				uvsCover[k++] = new Vector2(i/10.0f + 0.5f, COVER_ROUNDNESS);

				// Twelve triangles join each ring to the next one, 8 vertices on; the last ring
				// starts no segment.
				if (firstTime && i != 5) {
					spineTriangles[numQuads++] = vertsStart;   spineTriangles[numQuads++] = vertsStart+8; spineTriangles[numQuads++] = vertsStart+2;
					spineTriangles[numQuads++] = vertsStart+2; spineTriangles[numQuads++] = vertsStart+8; spineTriangles[numQuads++] = vertsStart+10;
					spineTriangles[numQuads++] = vertsStart+2; spineTriangles[numQuads++] = vertsStart+10; spineTriangles[numQuads++] = vertsStart+3;
					spineTriangles[numQuads++] = vertsStart+3; spineTriangles[numQuads++] = vertsStart+10; spineTriangles[numQuads++] = vertsStart+11;
					spineTriangles[numQuads++] = vertsStart+3; spineTriangles[numQuads++] = vertsStart+11; spineTriangles[numQuads++] = vertsStart+4;
					spineTriangles[numQuads++] = vertsStart+4; spineTriangles[numQuads++] = vertsStart+11; spineTriangles[numQuads++] = vertsStart+12;
					spineTriangles[numQuads++] = vertsStart+1; spineTriangles[numQuads++] = vertsStart+7; spineTriangles[numQuads++] = vertsStart+9;
					spineTriangles[numQuads++] = vertsStart+9; spineTriangles[numQuads++] = vertsStart+7; spineTriangles[numQuads++] = vertsStart+15;
					spineTriangles[numQuads++] = vertsStart+7; spineTriangles[numQuads++] = vertsStart+6; spineTriangles[numQuads++] = vertsStart+15;
					spineTriangles[numQuads++] = vertsStart+6; spineTriangles[numQuads++] = vertsStart+14; spineTriangles[numQuads++] = vertsStart+15;
					spineTriangles[numQuads++] = vertsStart+6; spineTriangles[numQuads++] = vertsStart+5; spineTriangles[numQuads++] = vertsStart+14;
					spineTriangles[numQuads++] = vertsStart+5; spineTriangles[numQuads++] = vertsStart+13; spineTriangles[numQuads++] = vertsStart+14;
				}

				angle += delta;
			}

			if (firstTime) {
				submeshes.Add(spineTriangles);
			}

			// The first pass sets topology and UVs once; later passes only move vertices and renew
			// normals.
			if (firstTime) {
				mesh.Clear();
				mesh.vertices = verticesCover;
				mesh.uv = uvsCover;
				mesh.subMeshCount = submeshes.Count;
				for (int i=0; i<submeshes.Count; ++i) {
					mesh.SetTriangles(submeshes[i], i);
				}
				mesh.RecalculateNormals();
			}
			else {
				mesh.vertices = verticesCover;
				mesh.RecalculateNormals();
			}

			firstTime = false;
		}

		// All three prev values are stored below, so this pass reruns only when an input moves or
		// a flag forces it.
		if (progress == prevCoverProgress && prevBookProgress == bookProgress && prevPagesProgress == pagesProgress && !changed && !materialsChanged)
			return;
		prevPagesProgress = pagesProgress;
		prevCoverProgress = progress;
		prevBookProgress = bookProgress;
		progress = Mathf.Clamp(progress, -1, 1);
		// Heading limits for the page curves. At progress 0 they are -PI and 0 (pointing -x and
		// +x). At progress 0.5 minAngle becomes -PI/2, following the lifted left board.
		float minAngle = progress <= 0 ? -Mathf.PI : progress*Mathf.PI - Mathf.PI;
		float maxAngle = progress >= 0 ? 0         : progress*Mathf.PI;

		float RevealProgress = Mathf.Clamp01(bookProgress);

		// The stack edges start 10% inside the heading range. The visible pages start between 10%
		// and 30% inside it, interpolated by RevealProgress.
		float sideMinAngle = Mathf.Min(minAngle + (maxAngle-minAngle)*0.1f, maxAngle);
		float sideMinAngleMax = Mathf.Lerp(minAngle + (maxAngle-minAngle)*0.1f,
		                                   Mathf.Min(minAngle + (maxAngle-minAngle)*0.3f, maxAngle),
		                                   RevealProgress);
		float sideMaxAngle = Mathf.Max(maxAngle - (maxAngle-minAngle)*0.1f, minAngle);
		float sideMaxAngleMin = Mathf.Lerp(Mathf.Max(minAngle, maxAngle - (maxAngle-minAngle)*0.3f),
		                                   maxAngle - (maxAngle-minAngle)*0.1f,
		                                   RevealProgress);

		Vector3 minCenter = left1;
		Vector3 maxCenter = right1;
		// The spine point where both visible pages begin slides from left1 to right1 as
		// bookProgress goes from 0 to 1.
		center = Vector3.Lerp(left1, right1, RevealProgress);

		// The lift below is halved while the cover is flat and reaches full size when a board is
		// fully turned.
		float fixPivot = Mathf.Lerp(0.5f, 1, Mathf.Abs(progress));

		// Steering target for the left visible page: left0 pushed along the turned board's normal
		// (along -z at progress ≤ 0) by 0.5 * RevealProgress * fixPivot. maxCenterBack does the
		// same for the right page using 1 - RevealProgress, so the stack lift moves from right to
		// left.
		Vector3 minCenterBack = left0 + new Vector3(Mathf.Cos(progress > 0 ? (progress*Mathf.PI - 0.5f*Mathf.PI) : -0.5f*Mathf.PI) * 0.5f * RevealProgress * fixPivot,
		                                           0,
		                                           Mathf.Sin(progress > 0 ? (progress*Mathf.PI - 0.5f*Mathf.PI) : -0.5f*Mathf.PI) * 0.5f * RevealProgress * fixPivot);
		Vector3 maxCenterBack = right0 +new Vector3(Mathf.Cos(progress < 0 ? (progress*Mathf.PI - 0.5f*Mathf.PI) : -0.5f*Mathf.PI) * 0.5f * (1-RevealProgress) * fixPivot,
		                                           0,
		                                           Mathf.Sin(progress < 0 ? (progress*Mathf.PI - 0.5f*Mathf.PI) : -0.5f*Mathf.PI) * 0.5f * (1-RevealProgress) * fixPivot);

		// From here the list holds the pages submeshes in order: block, left page, right page.
		if (pagesFirstTime)
			submeshes.Clear();

		k = 0;

		int leftBlockStart = k;
		// Each curve advances 20 steps of PAGE_WIDTH/COLUMNS = 0.15, so every curve is 3 units
		// long, whatever its shape.
		float heading = sideMinAngle;
		Vector3 pos = minCenter;
		for (int i=0; i<COLUMNS; ++i) {
			Vector2 currentUV = new Vector2((1-i / (float)COLUMNS), 1);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
			pos += new Vector3(Mathf.Cos(heading), 0, Mathf.Sin(heading)) * PAGE_WIDTH / COLUMNS;
			// After each step the heading turns 40% of the way toward the direction from the
			// current point to the target, so the curve bends smoothly toward it.
			float ang = Mathf.Atan2(left0.z - pos.z, left0.x - pos.x);
			// Headings lie around -PI..0. A target angle just past +PI is moved to just below -PI,
			// so that the 40% blend does not swing through 0.
			if (ang > 0.1f)
				ang -= Mathf.PI*2;
			heading = heading - (heading - ang)*0.4f;
		}
		// The end point is emitted twice: first as the last column, then as a cap pair whose u
		// runs from 0 to 1 across the fore edge.
		uvs[k] = new Vector2(0, 1); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 1); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 1); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(1, 1); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);

		// leftPagePoints records this curve; it drives the left page grid, the left collider and
		// bookCenter.
		heading = sideMinAngleMax;
		pos = center;

		for (int i=0; i<COLUMNS; ++i) {
			leftPagePoints[i] = pos;
			Vector2 currentUV = new Vector2((1-i / (float)COLUMNS), 1-RevealProgress);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
			pos += new Vector3(Mathf.Cos(heading), 0, Mathf.Sin(heading)) * PAGE_WIDTH / COLUMNS;
			float ang = Mathf.Atan2(minCenterBack.z - pos.z, minCenterBack.x - pos.x);
			if (ang > 0.1f)
				ang -= Mathf.PI*2;
			heading = heading - (heading - ang)*0.4f;
		}
		leftPagePoints[COLUMNS] = pos;
		uvs[k] = new Vector2(0, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(1, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);

		// The right stack strip starts 44 vertices after the left one, which the block triangles
		// depend on.
		int rightBlockStart = k;

		heading = sideMaxAngle;
		pos = maxCenter;
		for (int i=0; i<COLUMNS; ++i) {
			Vector2 currentUV = new Vector2((1-i / (float)COLUMNS), 0);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
			pos += new Vector3(Mathf.Cos(heading), 0, Mathf.Sin(heading)) * PAGE_WIDTH / COLUMNS;
			float ang = Mathf.Atan2(right0.z - pos.z, right0.x - pos.x);
			if (ang > 0.1f)
				ang -= Mathf.PI*2;
			heading = heading - (heading - ang)*0.4f;
		}
		uvs[k] = new Vector2(0, 0); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 0); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 0); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(1, 0); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);

		heading = sideMaxAngleMin;
		pos = center;
		for (int i=0; i<COLUMNS; ++i) {
			rightPagePoints[i] = pos;
			Vector2 currentUV = new Vector2((1-i / (float)COLUMNS), 1-RevealProgress);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
			uvs[k] = currentUV; vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
			pos += new Vector3(Mathf.Cos(heading), 0, Mathf.Sin(heading)) * PAGE_WIDTH / COLUMNS;
			float ang = Mathf.Atan2(maxCenterBack.z - pos.z, maxCenterBack.x - pos.x);
			if (ang > 0.1f)
				ang -= Mathf.PI*2;
			heading = heading - (heading - ang)*0.4f;
		}
		rightPagePoints[COLUMNS] = pos;
		uvs[k] = new Vector2(0, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(0, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, +PAGE_HEIGHT/2, pos.z);
		uvs[k] = new Vector2(1, 1-RevealProgress); vertices[k++] = new Vector3(pos.x, -PAGE_HEIGHT/2, pos.z);

		// Quads between each stack strip and the page strip 44 vertices later form the top (+y)
		// and bottom (-y) faces of the page block. The right side uses the opposite winding, and
		// the last four triangles close the fore edges from the cap vertices 42 and 43.
		if (pagesFirstTime) {
			int[] pageBlockTriangles = new int[20*4*3*2+12];
			int numQuads = 0;
			for (int i=0; i<20; ++i) {
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 44;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 2;

				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 2;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 44;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 44 + 2;

				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 1;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 2 + 1;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 44 + 1;

				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 2 + 1;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 44 + 2 + 1;
				pageBlockTriangles[numQuads++] = leftBlockStart + i*2 + 44 + 1;

				pageBlockTriangles[numQuads++] = rightBlockStart + i*2;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 2;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 44;

				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 2;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 44 + 2;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 44;

				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 1;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 44 + 1;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 2 + 1;

				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 2 + 1;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 44 + 1;
				pageBlockTriangles[numQuads++] = rightBlockStart + i*2 + 44 + 2 + 1;
			}
			pageBlockTriangles[numQuads++] = leftBlockStart + 42;
			pageBlockTriangles[numQuads++] = leftBlockStart + 42 + 44;
			pageBlockTriangles[numQuads++] = leftBlockStart + 42 + 1;

			pageBlockTriangles[numQuads++] = leftBlockStart + 42 + 44;
			pageBlockTriangles[numQuads++] = leftBlockStart + 42 + 44 + 1;
			pageBlockTriangles[numQuads++] = leftBlockStart + 42 + 1;

			pageBlockTriangles[numQuads++] = rightBlockStart + 42;
			pageBlockTriangles[numQuads++] = rightBlockStart + 42 + 1;
			pageBlockTriangles[numQuads++] = rightBlockStart + 42 + 44;

			pageBlockTriangles[numQuads++] = rightBlockStart + 42 + 44;
			pageBlockTriangles[numQuads++] = rightBlockStart + 42 + 1;
			pageBlockTriangles[numQuads++] = rightBlockStart + 42 + 44 + 1;
			submeshes.Add(pageBlockTriangles);
		}

		// Grid vertex (column i, row j) lives at leftGridStart + i*21 + j, and its right-page twin
		// lives ALL_ROWS later. Rows span y from -2.25 to +2.25.
		int leftGridStart = k;
		for (int i=0; i<=COLUMNS; ++i) {
			for (int j=0; j<=ROWS; ++j) {
				leftXY[i,j] = new Vector3(leftPagePoints[i].x, PAGE_HEIGHT * j/(float)ROWS - PAGE_HEIGHT/2, leftPagePoints[i].z);
				rightXY[i,j] = new Vector3(rightPagePoints[i].x, PAGE_HEIGHT * j/(float)ROWS - PAGE_HEIGHT/2, rightPagePoints[i].z);
				uvs[k] = new Vector2(1-i/(float)COLUMNS, j/(float)ROWS);
				uvs[k+ALL_ROWS] = new Vector2(i/(float)COLUMNS, j/(float)ROWS);
				vertices[k] = leftXY[i,j];
				vertices[k+ALL_ROWS] = rightXY[i,j];
				k++;
			}
		}
		// The right grid was written in the same loop, so k steps past it as well.
		k += ALL_ROWS;

		// Triangles index i + j*21, which is the stored layout with columns and rows swapped; it
		// covers the same quads only because the grid is 21 by 21. Changing COLUMNS or ROWS needs
		// these hard-coded 20 and 21 changed with it.
		if (pagesFirstTime) {
			int[] rightPageTriangles = new int[20*21*6];
			int[] leftPageTriangles = new int[rightPageTriangles.Length];
			int numQuadsRight = 0;
			int numQuads2 = 0;
			for (int i=0; i<=COLUMNS; ++i) {
				for (int j=0; j<=ROWS; ++j) {
					if (i < COLUMNS && j < ROWS) {
						rightPageTriangles[numQuadsRight++] = leftGridStart + ALL_ROWS + i + j*21;
						rightPageTriangles[numQuadsRight++] = leftGridStart + ALL_ROWS + i + 1 + j*21;
						rightPageTriangles[numQuadsRight++] = leftGridStart + ALL_ROWS + i + 1 + (j+1)*21;
						rightPageTriangles[numQuadsRight++] = leftGridStart + ALL_ROWS + i + j*21;
						rightPageTriangles[numQuadsRight++] = leftGridStart + ALL_ROWS + i + 1 + (j+1)*21;
						rightPageTriangles[numQuadsRight++] = leftGridStart + ALL_ROWS + i + (j+1)*21;

						leftPageTriangles[numQuads2++] = leftGridStart + i + j*21;             leftPageTriangles[numQuads2++] = leftGridStart + i+1 + (j+1)*21;  leftPageTriangles[numQuads2++] = leftGridStart + i+1 + j*21;
						leftPageTriangles[numQuads2++] = leftGridStart + i + j*21;             leftPageTriangles[numQuads2++] = leftGridStart + i + (j+1)*21;    leftPageTriangles[numQuads2++] = leftGridStart + i+1 + (j+1)*21;
					}
				}
			}
			submeshes.Add(leftPageTriangles);
			submeshes.Add(rightPageTriangles);
		}

		if (pagesFirstTime) {
			pagesMesh.Clear();
			pagesMesh.vertices = vertices;
			pagesMesh.uv = uvs;
			pagesMesh.subMeshCount = submeshes.Count;
			for (int i=0; i<submeshes.Count; ++i) {
				pagesMesh.SetTriangles(submeshes[i], i);
			}
			pagesMesh.RecalculateNormals();
		}
		else {
			pagesMesh.vertices = vertices;
			pagesMesh.uv = uvs;
			pagesMesh.RecalculateNormals();
		}

		// Both exact rest values hide the flipping page and its shadow; any value in between shows
		// them.
		bool activateReveal = pagesProgress != 0 && pagesProgress != 1;
		shadowRenderer.enabled = activateReveal;
		flippingPageRenderer.enabled = activateReveal;

		// The first pages pass builds the flipping-page topology even when no flip is under way.
		if (activateReveal || pagesFirstTime) {
			// The grids are rebuilt from the page curves because the previous frame's curl changed
			// them in place through flipGrid.
			for (int i=0; i<=COLUMNS; ++i) {
				for (int j=0; j<=ROWS; ++j) {
					leftXY[i,j] = new Vector3(leftPagePoints[i].x, PAGE_HEIGHT * j/(float)ROWS - PAGE_HEIGHT/2, leftPagePoints[i].z);
					rightXY[i,j] = new Vector3(rightPagePoints[i].x, PAGE_HEIGHT * j/(float)ROWS - PAGE_HEIGHT/2, rightPagePoints[i].z);
				}
			}

			// flipGrid aliases rightXY, so the curl rewrites the right grid in place.
			Vector3[,] flipGrid;
			if (flipSide == FlipSide.right2left) {
				flipGrid = rightXY;
				// Curl model: a fold line is tilted by foldAngle and moved across the page. Points past
				// the line wrap around a cylinder of radius normalSize; past half a turn (PI *
				// radius of arc) they lie flat again, mirrored.
				float revealProgressAbs = 1 - Mathf.Clamp01(pagesProgress);

				// Subtracting COVER_MIN_RAD (0.3) shifts the tilt curve. foldAngle reaches flipAngle only
				// as the turn finishes and is extrapolated below 180 early on, since Lerp isn't
				// clamped.
				float foldAngle = Mathf.Lerp(180, flipAngle, revealProgressAbs - COVER_MIN_RAD);

				// Mathf.Lerp clamps t to [0,1]. foldAngle therefore stays 180 until
				// revealProgressAbs passes 0.3. With flipAngle 210 it reaches 180 + 0.7*30 = 201
				// at revealProgressAbs 1; at pagesProgress 0.2 it is 195.
				float cos = Mathf.Cos(foldAngle * Mathf.Deg2Rad);
				float sin = Mathf.Sin(foldAngle * Mathf.Deg2Rad);

				// A point on the fold line at the bottom edge (y = -2.25); its x sweeps from -3 to
				// 3.5 as revealProgressAbs grows.
				Vector3 p1 = new Vector3(Mathf.Lerp(-3, 3.5f, revealProgressAbs), -2.25f, -2);
				// p2 runs along the fold line in XY, and n1 is at right angles to it. Both are
				// unit vectors, so the line equation below yields true distances.
				Vector3 p2 = new Vector3(sin,
				                         cos, 0);
				Vector3 n1 = new Vector3(cos,
				                         -sin, 0);
				Vector3 p3 = p1 + p2;
				float dirSign = 1;

				// Keeping p1 on the right fixes the sign convention, so that dirSign * (A*x + B*y
				// + C) is positive on the side that curls.
				if (p1.x < p3.x) {
					Vector3 tmp = p1;
					p1 = p3;
					p3 = tmp;
					dirSign = -1;
				}

				float A = p1.y - p3.y;
				float B = p3.x - p1.x;
				float C = p1.x*p3.y-p3.x*p1.y;

				// Cylinder radius, blended from 1 minus the outer-edge z of the landing page
				// (leftXY) and of this page. It is read before the loop moves flipGrid[20,0]; with
				// both pages at z = 0 it is 1.
				float normalSize = Mathf.Lerp(1 - leftXY[20,0].z, 1 - flipGrid[20,0].z, revealProgressAbs);
				for (int i=0; i<=ROWS; ++i) {
					Vector3 shift = Vector3.zero;
					for (int j=0; j<=COLUMNS; ++j) {
						float position = dirSign * (A * flipGrid[j,i].x + B * flipGrid[j,i].y + C);

						if (position < 0)
							continue;
						// Arc length to angle: position equals normalSize times the angle in
						// radians, converted here to degrees.
						float ang = Mathf.Rad2Deg * position / normalSize;
						// n1 points back toward the fold line, so this is the foot of the point on
						// the line raised by normalSize in -z, which is the cylinder axis.
						Vector3 planePoint = n1 * position + flipGrid[j,i] - new Vector3(0,0,normalSize);
						Vector3 spinePoint = Vector3.zero;
						if (j == 0)
							spinePoint = flipGrid[j,i];
						// At ang 0 the rotated offset is +z, so the point stays on the page; at
						// ang 180 it reaches the top of the cylinder, 2*normalSize above the page.
						// Beyond that, the second branch continues flat along n1 from the top, and
						// the two branches meet at position = PI*normalSize.
						if (ang < 180) {
							Quaternion rot = Quaternion.AngleAxis(-ang - 180, p2);
							flipGrid[j,i] = planePoint + rot * new Vector3(0,0,-1) * normalSize;
						}
						else {
							Quaternion rot = Quaternion.AngleAxis(0, p2);
							flipGrid[j,i] = planePoint + rot * new Vector3(0,0,-1) * normalSize + (position - Mathf.PI * normalSize) * n1;
						}
						flipGrid[j,i] += shift;
						// When column 0 curls, its displacement is undone and carried as shift to
						// every later column in the row, so the page stays attached at the spine.
						// If column 0 is skipped, shift stays zero.
						if (j == 0) {
							shift = spinePoint - flipGrid[j,i];
							flipGrid[j,i] = spinePoint;
						}
						// Vector3.Lerp clamps too: at pagesProgress ≤ 0.75 the curl is used as is,
						// while above that the page settles onto the left page shape (at 0.9 the
						// blend is 0.4).
						flipGrid[j,i] = Vector3.Lerp(leftXY[j,i], flipGrid[j,i], revealProgressAbs * 4);
					}
				}
				flipPageCornerCenter = flipGrid[20,10];
				// The angle of the outer edge from top row to bottom row, plus 90. A vertical edge
				// gives atan2(-4.5, 0) = -90, hence 0.
				flipPageAngle = Mathf.Atan2(flipGrid[20,0].y - flipGrid[20,20].y, flipGrid[20, 0].x - flipGrid[20, 20].x) * Mathf.Rad2Deg + 90;

				// The horizontal extent of the curled page, mostly taken from its top row, sets
				// the width and centre of the shadow.
				float minX = flipGrid[2,10].x;
				float maxX = flipGrid[20,10].x;
				for (int i=2; i<=20; ++i) {
					if (flipGrid[i,20].x < minX)
						minX = flipGrid[i,20].x;
					if (flipGrid[i,20].x > maxX)
						maxX = flipGrid[i,20].x;
				}

				// btf is 1 except within 0.05 of either end of the flip, where it drops to 0.75.
				// For example, revealProgressAbs 0.02 gives 0.4, clamped to 0.75.
				float btf = Mathf.Clamp((1-Mathf.Abs(revealProgressAbs - 0.5f)*2) / 0.1f, 0.75f, 1);
				// bts peaks mid-flip: at pagesProgress 0.5 it is 1 * 0.25 + 1 = 1.25, and it
				// returns to 1 at both ends.
				float bts = (1 - Mathf.Abs((1-revealProgressAbs - 0.5f)*2)) * Mathf.Lerp(0, 0.5f, 1-revealProgressAbs) + 1;
				shadow.localScale = new Vector3(0.4305f*Mathf.Clamp01(   bts*(maxX-minX) / 3 )*btf, 0.57f, 1);

				Vector3 shadowPos = shadow.localPosition;
				shadowPos.x = 0.99f*btf*bts*(maxX+minX)/2;
				// Mathf.Lerp clamps t, so y stays 0 until pagesProgress passes 0.3 and reaches
				// -0.03 from pagesProgress 0.8 onward.
				shadowPos.y = Mathf.Lerp(0, -0.03f, (1 - revealProgressAbs - COVER_MIN_RAD)*2);

				shadow.localPosition = shadowPos;
			}
			else {
				// The mirror case: the left page curls toward the right. Points with position ≤ 0
				// curl, the wrap angle runs negative, and the page blends into rightXY as
				// pagesProgress drops below 0.25.
				flipGrid = leftXY;
				float revealProgressAbs = Mathf.Clamp01(pagesProgress);

				// With flipAngle 210 the target tilt is 150, the mirror of 210 about 180.
				float foldAngle = Mathf.Lerp(180, 180 -(flipAngle - 180), 1 - revealProgressAbs - COVER_MIN_RAD);

				float cos = Mathf.Cos(foldAngle * Mathf.Deg2Rad);
				float sin = Mathf.Sin(foldAngle * Mathf.Deg2Rad);

				Vector3 p1 = new Vector3(Mathf.Lerp(-3.5f, 3, revealProgressAbs), -2.25f, -2);
				Vector3 p2 = new Vector3(sin,
				                         cos, 0);
				Vector3 n1 = new Vector3(cos,
				                         -sin, 0);
				Vector3 p3 = p1 + p2;
				float dirSign = 1;

				if (p1.x < p3.x) {
					Vector3 tmp = p1;
					p1 = p3;
					p3 = tmp;
					dirSign = -1;
				}

				float A = p1.y - p3.y;
				float B = p3.x - p1.x;
				float C = p1.x*p3.y-p3.x*p1.y;

				// Same radius rule with the roles swapped: rightXY is the landing page, and the
				// blend weight is 1 - revealProgressAbs.
				float normalSize = Mathf.Lerp(1 - rightXY[20,0].z, 1 - flipGrid[20,0].z, 1 - revealProgressAbs);
				for (int i=0; i<=ROWS; ++i) {
					Vector3 shift = Vector3.zero;
					for (int j=0; j<=COLUMNS; ++j) {
						float position = dirSign * (A * flipGrid[j,i].x + B * flipGrid[j,i].y + C);

						if (position > 0)
							continue;
						float ang = Mathf.Rad2Deg * position / normalSize;
						Vector3 planePoint = n1 * position + flipGrid[j,i] - new Vector3(0,0,normalSize);
						Vector3 spinePoint = Vector3.zero;
						if (j == 0)
							spinePoint = flipGrid[j,i];
						if (ang > -180) {
							Quaternion rot = Quaternion.AngleAxis(-ang - 180, p2);
							flipGrid[j,i] = planePoint + rot * new Vector3(0,0,-1) * normalSize;
						}
						else {
							Quaternion rot = Quaternion.AngleAxis(0, p2);
							flipGrid[j,i] = planePoint + rot * new Vector3(0,0,-1) * normalSize + (position + Mathf.PI * normalSize) * n1;
						}
						flipGrid[j,i] += shift;
						if (j == 0) {
							shift = spinePoint - flipGrid[j,i];
							flipGrid[j,i] = spinePoint;
						}
						flipGrid[j,i] = Vector3.Lerp(rightXY[j,i], flipGrid[j,i], (1-revealProgressAbs)*4);
					}
				}
				flipPageCornerCenter = flipGrid[20,10];
				flipPageAngle = Mathf.Atan2(flipGrid[20,0].y - flipGrid[20,20].y, flipGrid[20, 0].x - flipGrid[20, 20].x) * Mathf.Rad2Deg + 90;

				float minX = flipGrid[2,10].x;
				float maxX = flipGrid[20,10].x;
				for (int i=2; i<=20; ++i) {
					if (flipGrid[i,20].x < minX)
						minX = flipGrid[i,20].x;
					if (flipGrid[i,20].x > maxX)
						maxX = flipGrid[i,20].x;
				}

				float btf = Mathf.Clamp((1-Mathf.Abs(revealProgressAbs - 0.5f)*2) / 0.1f, 0.75f, 1);
				float bts = (1 - Mathf.Abs((revealProgressAbs-0.5f)*2)) * Mathf.Lerp(0, 0.5f, revealProgressAbs) + 1;
				shadow.localScale = new Vector3(0.4305f*Mathf.Clamp01(   bts*(maxX-minX) / 3 )*btf, 0.57f, 1);

				Vector3 shadowPos = shadow.localPosition;
				shadowPos.x = 0.99f*btf*bts*(maxX+minX)/2;
				shadowPos.y = Mathf.Lerp(0, -0.03f, (1 - revealProgressAbs - COVER_MIN_RAD)*2);

				shadow.localPosition = shadowPos;
			}

			// Index lists are only allocated on the first pass; later passes only replace
			// positions.
			int[] frontTriangles = null;
			int[] backTriangles = null;
			if (pagesFirstTime) {
				frontTriangles = new int[20*21*6];
				backTriangles = new int[frontTriangles.Length];
			}
			int numQuadsMesh = 0;
			int numQuadsMesh2 = 0;

			int verticesCounter = 0;
			for (int i=0; i<=COLUMNS; ++i) {
				for (int j=0; j<=ROWS; ++j) {
					// The same position is written to both copies so that front and back move
					// together.
					verts[verticesCounter] = flipGrid[i,j];
					verts[verticesCounter + ALL_ROWS] = flipGrid[i,j];
					if (pagesFirstTime) {
						fuvs[verticesCounter] = new Vector2(i/(float)COLUMNS, j/(float)ROWS);
						// The back copy mirrors u so that the texture reads correctly from behind.
						fuvs[verticesCounter + ALL_ROWS] = new Vector2(1-i/(float)COLUMNS, j/(float)ROWS);
						if (i < COLUMNS && j < ROWS) {
							frontTriangles[numQuadsMesh++] = i + j*21;
							frontTriangles[numQuadsMesh++] = i + 1 + j*21;
							frontTriangles[numQuadsMesh++] = i + 1 + (j+1)*21;

							frontTriangles[numQuadsMesh++] = i + j*21;
							frontTriangles[numQuadsMesh++] = i + 1 + (j+1)*21;
							frontTriangles[numQuadsMesh++] = i + (j+1)*21;

							// Reversed winding makes the back triangles face the other way.
							backTriangles[numQuadsMesh2++] = ALL_ROWS + i + j*21;
							backTriangles[numQuadsMesh2++] = ALL_ROWS + i + 1 + (j+1)*21;
							backTriangles[numQuadsMesh2++] = ALL_ROWS + i + 1 + j*21;
							backTriangles[numQuadsMesh2++] = ALL_ROWS + i + j*21;
							backTriangles[numQuadsMesh2++] = ALL_ROWS + i + (j+1)*21;
							backTriangles[numQuadsMesh2++] = ALL_ROWS + i + 1 + (j+1)*21;
						}
					}
					verticesCounter++;
				}
			}
			// Submesh 0 holds the back faces and submesh 1 the front, which is the order the
			// flipping-page material slots follow.
			if (pagesFirstTime) {
				flippingPageMesh.Clear();
				flippingPageMesh.vertices = verts;
				flippingPageMesh.uv = fuvs;
				flippingPageMesh.subMeshCount = 2;
				flippingPageMesh.SetTriangles(backTriangles, 0);
				flippingPageMesh.SetTriangles(frontTriangles, 1);
				flippingPageMesh.RecalculateNormals();
			}
			else {
				flippingPageMesh.vertices = verts;
				flippingPageMesh.RecalculateNormals();
			}
		}

		// Collider strips follow the pages only while no flip is under way.
		if (pagesProgress == 0 || pagesProgress == 1) {
			int[] colliderTriangles = null;
			if (pagesFirstTime) {
				colliderTriangles = new int[20*2*3];
			}
			k = 0;

			int colliderIndex = 0;
			for (int i=0; i<=COLUMNS; ++i) {
				if (pagesFirstTime) {
					if (i < COLUMNS) {
						colliderTriangles[colliderIndex++] = k;
						colliderTriangles[colliderIndex++] = k+1;
						colliderTriangles[colliderIndex++] = k+2;
						colliderTriangles[colliderIndex++] = k+2;
						colliderTriangles[colliderIndex++] = k+1;
						colliderTriangles[colliderIndex++] = k+3;
					}
				}
				// Each page point gives a top vertex and a bottom vertex, forming a 20-quad strip
				// over the page surface.
				verticesPagesProgress[k++] = leftPagePoints[i] + new Vector3(0, +PAGE_HEIGHT/2, 0);
				verticesPagesProgress[k++] = leftPagePoints[i] - new Vector3(0, +PAGE_HEIGHT/2, 0);
			}

			// Unity's Mesh.vertices setter copies the array, which lets the same buffer be
			// refilled for the right page below.
			leftPageMesh.vertices = verticesPagesProgress;
			if (pagesFirstTime) {
				leftPageMesh.triangles = colliderTriangles;
			}
			// Assigning sharedMesh again is what makes the collider take up the new vertices.
			// While |progress| ≥ 0.6, the collider keeps the shape it last had.
			if (Mathf.Abs(progress) < 0.6f) {
				leftPageCollider.sharedMesh = leftPageMesh;
			}

			k = 0;
			colliderIndex = 0;
			// The same index buffer is refilled with reversed winding for the right page; the left
			// mesh already holds its own copy of the left indices.
			for (int i=0; i<=COLUMNS; ++i) {
				if (pagesFirstTime) {
					if (i < COLUMNS) {
						colliderTriangles[colliderIndex++] = k;
						colliderTriangles[colliderIndex++] = k+2;
						colliderTriangles[colliderIndex++] = k+1;
						colliderTriangles[colliderIndex++] = k+2;
						colliderTriangles[colliderIndex++] = k+3;
						colliderTriangles[colliderIndex++] = k+1;
					}
				}
				verticesPagesProgress[k++] = rightPagePoints[i] + new Vector3(0, +PAGE_HEIGHT/2, 0);
				verticesPagesProgress[k++] = rightPagePoints[i] - new Vector3(0, +PAGE_HEIGHT/2, 0);
			}

			rightPageMesh.vertices = verticesPagesProgress;
			if (pagesFirstTime) {
				rightPageMesh.triangles = colliderTriangles;
			}
			if (Mathf.Abs(progress) < 0.6f) {
				rightPageCollider.sharedMesh = rightPageMesh;
			}
		}

		// Reassigning the arrays pushes any material instances replaced since the last frame to
		// the renderers.
		if (materialsChanged) {
			flippingPageRenderer.sharedMaterials = flippingPageMaterialsInstance;
			pagesRenderer.sharedMaterials = pagesMaterialsInstance;
			materialsChanged = false;
			if (activateFlippingPages) {
				flippingPageGo.SetActive(true);
				shadow.gameObject.SetActive(true);
				activateFlippingPages = false;
			}
		}
		// Average of both ends of both visible page curves.
		bookCenter = (leftPagePoints[COLUMNS] + leftPagePoints[0] + rightPagePoints[0] + rightPagePoints[COLUMNS]) / 4;

		// Topology is fixed from here on; dropping the list and the UV buffer frees memory used
		// only for the first build.
		if (pagesFirstTime) {
			pagesFirstTime = false;
			submeshes = null;
			fuvs = null;
		}

		changed = false;
	}

	/// <summary>
	/// Turns the board vertices in [vertsStart, vertsEnd) about pivot. The anchors are turned only
	/// on the m = -1 face, so each pivot moves them once even though every board has two faces.
	/// </summary>
	private void RotateSide(int m, int n, int vertsStart, int vertsEnd, Vector3 pivot, float cos, float sin) {
		for (int v=vertsStart; v<vertsEnd; ++v) {
			verticesCover[v] = RotateXZ(verticesCover[v], pivot, cos, sin);
		}
		if (m == -1) {
			if (progress > 0 && n == -1) {
				left0 = RotateXZ(left0, pivot, cos, sin);
				left1 = RotateXZ(left1, pivot, cos, sin);
				left2 = RotateXZ(left2, pivot, cos, sin);
			}
			if (progress < 0 && n == 1) {
				right0 = RotateXZ(right0, pivot, cos, sin);
				right1 = RotateXZ(right1, pivot, cos, sin);
				right2 = RotateXZ(right2, pivot, cos, sin);
			}
		}
	}

	/// <summary>
	/// Rotates point in the XZ plane about pivot and keeps y. For example, (1,0,0) about the origin
	/// with cos 0 and sin 1 becomes (0,0,1).
	/// </summary>
	private static Vector3 RotateXZ(Vector3 point, Vector3 pivot, float cos, float sin) {
		Vector3 offset = point - pivot;
		point.x = cos * offset.x - sin * offset.z + pivot.x;
		point.z = sin * offset.x + cos * offset.z + pivot.z;
		return point;
	}
}

}
