using UnityEngine;

/// <summary>
/// The app's root: the host creates it on the "App" GameObject. Awake creates the managers and the HUD,
/// Start connects and pushes the first page, Update ticks them every frame. Its static members are the
/// objects the rest of the client reads.
/// </summary>
public partial class FApp : MonoBehaviour
{
	public static FApp Instance { get; private set; }

	void Awake()
	{
		Instance = this;
		Debug.Log("FApp: awake");
	}

	void Start()
	{
	}

	void Update()
	{
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
