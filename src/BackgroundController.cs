/*
 * Scrolls a layered parallax background and spawns moving props ahead of, beside and on the road.
 * Resize stretches the tiled layers to the screen width, and SetScrollSpeed sets the rate that
 * Update adds into offsetX each frame. Update writes offsetX, scaled per layer, into each
 * material's _UVOffsetX property. Once a second, after Setup has supplied a GameplayController, it
 * rolls for each prop group and spawns a prefab just past the right edge, passing the controller
 * on through ObjectMove.Setup. Spawn positions use the width and height from the last Resize call.
 */
using UnityEngine;

public class BackgroundController : MonoBehaviour
{
    public SpriteRenderer skyLayer;
    public SpriteRenderer farLayer;
    public SpriteRenderer midLayer;
	public GameObject[] midLayerObjects;
    public SpriteRenderer roadLayer;
	public GameObject[] roadLayerObjects;
    public SpriteRenderer frontLayer;
    public GameObject[] frontLayerObjects;

	/// <summary>
	/// Multipliers on offsetX; with 0.05 the sky moves at a twentieth of the road's rate, because
	/// the road layer uses offsetX unscaled.
	/// </summary>
	public float skyLayerKoeff = 0.05f;
	public float farLayerKoeff = 0.25f;
	public float midLayerKoeff = 0.5f;
	/// <summary>
	/// Percent chances, rolled once per second against Random.Range(0, 100), so 5 spawns on about
	/// one roll in twenty; 0 never spawns and 100 or more always does.
	/// </summary>
	public int midLayerObjectsProbability = 5;
	public int roadLayerObjectsProbability = 2;
	public float frontLayerKoeff = 1.5f;
	public int frontLayerObjectsProbability = 30;
	/// <summary>
	/// Speed multiplier given to each spawned front prop's ObjectMove; road props keep the
	/// multiplier set on their prefab.
	/// </summary>
	public float frontLayerObjectsKoeff = 2.5f;

    private GameplayController gameplay;
    private float screenWidth;
    private float screenHeight;
    private float scrollSpeed;
    private float offsetX;
    /// <summary>
    /// Time.timeSinceLevelLoad of the last spawn roll.
    /// </summary>
    private float prevTime;
    private int xOffsetId;

    void Start() {
        // Start runs before the first Update, so the id is resolved once and ready for every
        // SetFloat call.
        xOffsetId = Shader.PropertyToID("_UVOffsetX");
    }

    public void Setup(GameplayController gp) {
        this.gameplay = gp;
    }

    public void Resize(float width, float height) {
        screenWidth = width;
        screenHeight = height;

        // Only the width changes, keeping each sprite's height; far and mid are optional and
        // skipped when unassigned, and the front layer is not resized.
        skyLayer.size = new Vector2(width, skyLayer.size.y);
        if (farLayer != null) {
            farLayer.size = new Vector2(width, farLayer.size.y);
        }
        if (midLayer != null) {
            midLayer.size = new Vector2(width, midLayer.size.y);
        }
        roadLayer.size = new Vector2(width, roadLayer.size.y);
    }

    public void SetScrollSpeed(float speed) {
        scrollSpeed = speed;
    }

    void Update() { 
		// No spawning until Setup has run, then at most one roll per second; the timer resets
		// whether or not anything spawns.
		if (gameplay && Time.timeSinceLevelLoad - prevTime > 1.0f) {
			prevTime = Time.timeSinceLevelLoad;
			if (Random.Range(0, 100) < frontLayerObjectsProbability) {
				var newObject = Instantiate(frontLayerObjects[Random.Range(0, frontLayerObjects.Length)]);
				Vector3 size = newObject.GetComponent<SpriteRenderer>().bounds.size;
				// Placed one sprite width past screenWidth; y is (-screenHeight + half the sprite
				// height) / 2, e.g. screenHeight 10 and a sprite 2 tall gives (-10 + 1) / 2 =
				// -4.5.
				newObject.transform.position = new Vector3(screenWidth + size.x, (-screenHeight + size.y * 0.5f)/2.0f, newObject.transform.position.z);
				var otherMove = newObject.GetComponent<ObjectMove>();
                otherMove.speedMultiplier = frontLayerObjectsKoeff;
				otherMove.Setup(gameplay);
			}
            if (Random.Range(0, 100) < midLayerObjectsProbability) {
                var newObject = Instantiate(midLayerObjects[Random.Range(0, midLayerObjects.Length)]);
                Vector3 size = newObject.GetComponent<SpriteRenderer>().bounds.size;
                // Mid props spawn at y 0 and move at midLayerKoeff, the same factor the mid
                // background layer scrolls with.
                newObject.transform.position = new Vector3(screenWidth + size.x, 0.0f, newObject.transform.position.z);
                var otherMove = newObject.GetComponent<ObjectMove>();
                otherMove.speedMultiplier = midLayerKoeff;
                otherMove.Setup(gameplay);
            }
            if (Random.Range(0, 100) < roadLayerObjectsProbability) {
                var newObject = Instantiate(roadLayerObjects[Random.Range(0, roadLayerObjects.Length)]);
                Vector3 size = newObject.GetComponent<SpriteRenderer>().bounds.size;
                // Road props take the road layer's y so they sit on the road.
                newObject.transform.position = new Vector3(screenWidth + size.x, roadLayer.transform.position.y, newObject.transform.position.z);
                var otherMove = newObject.GetComponent<ObjectMove>();
                otherMove.Setup(gameplay);
            }
        }
		
        // offsetX grows without limit; with the defaults, offsetX 100 gives sky 5, far 25, mid 50,
        // road 100 and front 150.
        offsetX += Time.deltaTime * scrollSpeed;
        skyLayer.material.SetFloat(xOffsetId, offsetX * skyLayerKoeff);
        if (farLayer != null) {
            farLayer.material.SetFloat(xOffsetId, offsetX * farLayerKoeff);
        }
        if (midLayer != null) {
            midLayer.material.SetFloat(xOffsetId, offsetX * midLayerKoeff);
        }
        roadLayer.material.SetFloat(xOffsetId, offsetX);
        if (frontLayer != null) {
            frontLayer.material.SetFloat(xOffsetId, offsetX * frontLayerKoeff);
        }
    }
}
