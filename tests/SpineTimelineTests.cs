/*
 * Checks the Spine rotate and scale timelines on a one-bone skeleton. Frames are set by index with
 * a time and values. Apply gets the last and current time, no event list and an alpha of 1, and
 * the test then reads the bone's values back.
 */
using Spine;
using Xunit;

// The Spine timelines in src/Spine: keyed rotation and scale applied to a bone.
public class SpineTimelineTests {
	static Skeleton OneBone() {
		SkeletonData data = new SkeletonData();
		data.bones.Add(new BoneData("root"));
		return new Skeleton(data);
	}

	[Fact]
	public void RotationIsInterpolatedBetweenKeysAndHeldPastTheLast() {
		RotateTimeline timeline = new RotateTimeline(2);
		timeline.SetFrame(0, 0f, 0f);
		timeline.SetFrame(1, 1f, 90f);
		Skeleton skeleton = OneBone();
		// At 0.5 s, halfway between the keys 0 and 90, the bone turns to 45. Past the last key it
		// holds 90.
		timeline.Apply(skeleton, 0f, 0.5f, null, 1f);
		Assert.Equal(45f, skeleton.bones.Items[0].rotation, 3);
		timeline.Apply(skeleton, 0.5f, 2f, null, 1f);
		Assert.Equal(90f, skeleton.bones.Items[0].rotation, 3);
		// The short way round: 350 degrees is reached by turning -10.
		timeline.SetFrame(1, 1f, 350f);
		skeleton = OneBone();
		timeline.Apply(skeleton, 0f, 0.5f, null, 1f);
		// Halfway along the -10 turn gives -5, not 175.
		Assert.Equal(-5f, skeleton.bones.Items[0].rotation, 3);
	}

	[Fact]
	public void ScaleIsInterpolatedBetweenKeysAndHeldPastTheLast() {
		ScaleTimeline timeline = new ScaleTimeline(2);
		timeline.SetFrame(0, 0f, 1f, 1f);
		timeline.SetFrame(1, 1f, 2f, 3f);
		// A stepped first frame holds 1 until the next key. After SetLinear, halfway gives 1.5 for
		// x (1 to 2) and 2 for y (1 to 3).
		timeline.SetStepped(0);
		Skeleton skeleton = OneBone();
		timeline.Apply(skeleton, 0f, 0.5f, null, 1f);
		Assert.Equal(1f, skeleton.bones.Items[0].scaleX, 3);
		timeline.SetLinear(0);
		timeline.Apply(skeleton, 0f, 0.5f, null, 1f);
		Assert.Equal(1.5f, skeleton.bones.Items[0].scaleX, 3);
		Assert.Equal(2f, skeleton.bones.Items[0].scaleY, 3);
		timeline.Apply(skeleton, 0.5f, 5f, null, 1f);
		Assert.Equal(3f, skeleton.bones.Items[0].scaleY, 3);
	}
}
