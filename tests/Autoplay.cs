using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A player for the tests: taps at the tutorial's prompts, at each corner, and before each gap or trap
/// (twice for a double one). It reads the runner's state from the game's private fields.
/// </summary>
public class Autoplay
{
	readonly GamePlayScript _game;
	bool _needDouble;

	/// <summary>While set, traps are not jumped: the runner dies on the next one.</summary>
	public bool SkipNextJump;

	public Autoplay(GamePlayScript game) { _game = game; }

	public T Field<T>(string name)
	{
		return (T)typeof(GamePlayScript).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(_game);
	}

	/// <summary>The block under the runner, found as the game finds it.</summary>
	public LevelBlock BlockUnder()
	{
		RaycastHit hit;
		Vector3 pos = _game.MainCharacter.localPosition;
		return Physics.Raycast(pos + Vector3.up * 6, Vector3.down, out hit) ? hit.collider.GetComponentInChildren<BlockScript>().Block : null;
	}

	bool TapNeeded()
	{
		if (Field<bool>("_isTutorialPaused")) return true;
		LevelBlock current = Field<LevelBlock>("_currentBlock");
		bool goingRight = Field<bool>("_playerGoingRight");
		bool onGround = Field<bool>("_playerTouchGround");
		if (current == null) return false;
		if (current.Segment.GoingRight != goingRight) return onGround;
		if (!onGround) return _needDouble && Field<float>("_playerVSpeed") < 2f && !(_needDouble = false);

		// A fireball coming at the runner is jumped when it is close.
		Vector3 ball = _game.FireBall.localPosition - _game.MainCharacter.localPosition;
		if (_game.FireBall.gameObject.activeSelf && Mathf.Abs(ball.x) + Mathf.Abs(ball.z) < 6.5f && Vector3.Dot(ball, goingRight ? Vector3.forward : Vector3.right) > 0)
		{
			return !SkipNextJump;
		}

		LevelSegment seg = current.Segment;
		int index = Array.IndexOf(seg.Blocks, current);
		Vector3 pos = _game.MainCharacter.localPosition;
		float along = goingRight ? pos.z - seg.StartPosition.z : pos.x - seg.StartPosition.x;
		int traps = 0;
		for (int k = index + 1; k < seg.Blocks.Length && (seg.Blocks[k].IsEmpty || seg.Blocks[k].Type == BlockType.spikes || seg.Blocks[k].Type == BlockType.slow || seg.Blocks[k].Cactus); k++) traps++;
		if (traps == 0 || (index + 1) * 3.4f - 1.7f - along > 1f) return false;
		if (SkipNextJump) return false;
		_needDouble = traps > 1;
		return true;
	}

	/// <summary>Plays frames until the condition holds (or the frames run out); returns whether it held.</summary>
	public bool PlayUntil(Func<bool> condition, int maxFrames = 6000)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition()) return true;
			if (TapNeeded()) EngineHost.Tap();
			EngineHost.Step(1f / 60f);
		}
		return condition();
	}
}
