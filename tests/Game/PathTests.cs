using UnityEngine;
using Xunit;

public class PathTests
{
	static FollowPath MakePath(bool loop)
	{
		FollowPath path = null;
		Host.Reset();
		Host.Build(() => {
			path = new GameObject("walker").AddComponent<FollowPath>();
			path.pathLoop = loop;
			path.controlPoints = new[] {
				new PathControlPoint { pos = new Vector3(0, 0, 0), duration = 1f },
				new PathControlPoint { pos = new Vector3(10, 0, 0), duration = 1f },
				new PathControlPoint { pos = new Vector3(10, 5, 0), duration = 0.5f },
			};
		});
		// Frame time is fixed so that frame counts map to path time: ten frames make one second.
		Host.frameDelta = 0.1f;
		return path;
	}

	[Fact]
	public void FollowsThePointsOverTheirDurationsAndStopsAtTheEnd()
	{
		FollowPath path = MakePath(false);
		// Six frames advance only 0.5 s, so the first frame adds no time; x = 10 × 0.5 = 5 on the
		// 0 to 10 leg.
		Host.Run(6);	// 0.5 s into the first leg
		Assert.Equal(5f, path.transform.position.x, 3);
		Host.Run(30);
		// Thirty more frames run far past both legs; without pathLoop the walker rests on the last
		// point.
		Assert.Equal(new Vector3(10, 5, 0), path.transform.position);
	}

	[Fact]
	public void LoopsBackToTheFirstPointWhenPathLoopIsSet()
	{
		FollowPath path = MakePath(true);
		Host.Run(28);	// both legs and the closing leg back to the start done, then a tenth of the first leg again
		Assert.Equal(1f, path.transform.position.x, 3);
		Assert.Equal(0f, path.transform.position.y, 3);
	}
}
