/*
 * Drives a loading screen that prepares the world and then builds chunk faces one column at a
 * time. Start allocates the chunk grid, centres the player's x and z on it, and lays out one dot
 * per viewed x column. The first frame does no work; on the second, Update loads or generates the
 * world and reads the view bounds. Each later frame builds faces for one x row of chunks and marks
 * a dot, and after the last row it sets the player's height and loads the "game" scene. The view
 * bounds are static fields shared with BuildFaces, so they must be read before it runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour {
	public GameObject LoadingDotsObject;
	public GameObject LoadingDotPrefab;
	public Sprite DotFinishedSprite;
	private GameObject[] LoadingDots;
	
	private static long loadTime;
	
	private int tick;
	
	private static int row;
	
	private static int viewXMax;
	private static int viewZMin;
	private static int viewZMax;
	private static int viewXSize;
	private int rowIndex;

	// Use this for initialization
	void Start () {
		tick = 0;
		loadTime = 0;
		World.chunks = new Chunk[World.normalChunksX, World.normalChunksZ];
		Player.local.pos.x = World.chunks.GetLength(0) * Chunk.chunkWidth/2 + 0.1f;
		Player.local.pos.z = World.chunks.GetLength(1) * Chunk.chunkWidth/2;
		viewXSize = World.GetViewXSize();
		// Dots are 25 units apart, and this shift centres the row: with 5 dots it is -50, putting
		// the dots at -50 through 50.
		LoadingDotsObject.transform.localPosition = new Vector2((viewXSize-1f) * -25f /2f, -70f);
		LoadingDots = new GameObject[viewXSize];
		for (int i = 0; i < LoadingDots.Length; i++) {
			GameObject newDot = (GameObject)Instantiate(LoadingDotPrefab, Vector3.zero, Quaternion.identity);
			newDot.transform.SetParent(LoadingDotsObject.transform);
			newDot.transform.localPosition = new Vector2(i*25, 0);
			LoadingDots[i] = newDot;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (tick == 1) {
			PrepareWorld();
			viewXMax = World.GetViewXMax();
			viewZMin = World.GetViewZMin();
			viewZMax = World.GetViewZMax();
			viewXSize = World.GetViewXSize();
			row = World.GetViewXMin();
		}
		if (tick > 0) {
			// Only one row is built per frame, so the dots fill in as rows finish.
			if (row <= viewXMax) {
				long currTime = MainMenu.TimeMillis();
				BuildFaces(row);
				loadTime += MainMenu.TimeMillis() - currTime;
				// rowIndex starts at 0 and rises once per built row, so dots are marked from left
				// to right.
				LoadingDots[rowIndex].GetComponent<Image>().sprite = DotFinishedSprite;
				rowIndex++;
				row++;
			}
			// This is a separate check rather than an else, so the scene loads in the same frame
			// as the last row.
			if (row > viewXMax) {
				Debug.Log(loadTime + "ms to build faces");
				Player.local.pos.y = World.GetHighestBlock((int)Player.local.pos.x, (int)Player.local.pos.z) + 1;
				Application.LoadLevel("game");
				
			}
		}
		tick++;
	}
	
	public static void PrepareWorld() {
		if (MainMenu.GameExists()) {
			long currTime = MainMenu.TimeMillis();
			MainMenu.LoadGame();
			Debug.Log((MainMenu.TimeMillis() - currTime) + "ms to load world");
		} else {
			Debug.Log("Generating World");
			long currTime = MainMenu.TimeMillis(); 
			World.Generate();
			Debug.Log((MainMenu.TimeMillis() - currTime) + "ms to generate world");
			// A new world gets one PICK_STONE before it is first saved.
			Inventory.SetAmountRaw(Block.PICK_STONE, 1);
			currTime = MainMenu.TimeMillis(); 
			MainMenu.SaveGame();
			Debug.Log((MainMenu.TimeMillis() - currTime) + "ms to offload world");
		}
	}
	
	public static void BuildFaces(int row) {
		for (int z = viewZMin; z <= viewZMax; z++) {
			// Chunks that fail CanBuildFaces are skipped and get no faces here.
			if (World.chunks[row,z].CanBuildFaces()) {
				World.chunks[row,z].BuildFaces(true);
			}
		}
	}
}
