using System.Collections.Generic;

// Represents the current status of a level in a pack. This is only a copy of the row information
// stored in the database, used for convenience. Note that BestTime and BestMoves will be zero
// when IsSolved is false (and perhaps when Stars is zero).
public sealed class LevelStatus
{
	/// <summary>Best time in seconds.</summary>
	public int BestTime;
	/// <summary>Best number of turns needed to solve.</summary>
	public int BestMoves;
	/// <summary>Stars earned during the best attempt, from 0 to 3. </summary>
	public int Stars;

	public LevelStatus()
	{

	}

	/// <summary> Whether this level is considered solved by the player. </summary>
	public bool IsSolved { get { return Stars > 0; } }
	/// <summary>Whether this is considered a perfect solve.</summary>
	public bool IsPerfect { get { return Stars == App.StarsPerLevel; } }

	/// <summary> Update the best result with the provided data. This is used when sync'ing over the cloud. </summary>
	public void MergeResult(int bestMoves, int stars)
	{
		// Zero means no recorded moves: an incoming positive count replaces it, otherwise the
		// lower move count wins. An incoming zero never replaces a real value.
		if (bestMoves > 0 && (BestMoves <= 0 || bestMoves < BestMoves))
			BestMoves = bestMoves;
		
		// Stars only ever rise when merging.
		if (Stars < stars)
			Stars = stars;
	}

	/// <summary> Merge this result with another instance. </summary>
	public void MergeResult(LevelStatus other)
	{
		MergeResult(other.BestMoves, other.Stars);
	}

	/// <summary>
	/// Shared instance; changing its fields would affect every user of None.
	/// </summary>
	public static readonly LevelStatus None = new LevelStatus();
}

public sealed class PlayerProgress
{
	public Dictionary<string, List<LevelStatus>> Packs = new Dictionary<string, List<LevelStatus>>();

	public PlayerProgress()
	{

	}

	/// <summary> Get the status list for the specified pack. If the pack doesn't exist, an empty list is instantiated. </summary>
	public List<LevelStatus> GetPack(string sku, int ensureItemCount = 0)
	{
		List<LevelStatus> levels;
		if (!Packs.TryGetValue(sku, out levels))
		{
			levels = new List<LevelStatus>();
			Packs[sku] = levels;
		}
		// Pads with unsolved entries up to the requested count and never shrinks the list.
		for (var i = levels.Count; i < ensureItemCount; i++)
			levels.Add(new LevelStatus());
		return levels;
	}

	/// <summary> Merge this progress object with a different instance. </summary>
	public void MergeWithProgress(PlayerProgress progress)
	{
		foreach (var pair in progress.Packs)
		{
			var sku = pair.Key;
			var levels = pair.Value;
			// Asks for at least the incoming length so every index below is valid.
			var packStatus = GetPack(sku, levels.Count);
			for (var i = 0; i < levels.Count; i++)
				packStatus[i].MergeResult(levels[i]);
		}
	}
}
