/*
 * Adding FApp makes it FApp.Instance, each EngineHost.Frame advances Time.frameCount by one, and
 * destroying the app clears the instance after one more frame.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheHostStartsFAppAndRunsItsFrames()
	{
		GameObject app = new GameObject("App");
		FApp fapp = app.AddComponent<FApp>();
		Assert.Same(fapp, FApp.Instance);
		int before = Time.frameCount;
		for (int i = 0; i < 3; i++)
			EngineHost.Frame(1f / 60f);
		Assert.Equal(before + 3, Time.frameCount);
		Object.Destroy(app);
		EngineHost.Frame(1f / 60f);
		Assert.Null(FApp.Instance);
	}
}
