/*
 * Converts player progress to and from a byte array. The layout is an Int32 format version, an
 * Int32 pack count, then for each pack its sku as a length-prefixed string, an Int32 level count
 * and one Int32 best-moves and stars pair per level. Packing walks LevelPacks.Packs and leaves out
 * packs with no statuses. Parsing merges each pair into a new PlayerProgress.
 */
using GarleVia.Libraries.Flow3D;
using System.Collections.Generic;
using System.IO;

public class CloudDataParser
{
    private const int ParserVersion = 1;

    private PlayerProgress ParsePlayerProgress(BinaryReader reader, int parserVersion)
    {
        var progress = new PlayerProgress();
        var packCount = reader.ReadInt32();
        for (var i = 0; i < packCount; i++)
        {
            var sku = reader.ReadString();
            var statusCount = reader.ReadInt32();
            var levelStatuses = progress.GetPack(sku, statusCount);
            for (var j = 0; j < statusCount; j++)
            {
                var bestMoves = reader.ReadInt32();
                var stars = reader.ReadInt32();
                // Each stored pair is merged into the fresh progress through MergeResult.
                levelStatuses[j].MergeResult(bestMoves, stars);
            }
        }
        return progress;
    }

    private void PackPlayerProgress(BinaryWriter writer, PlayerProgress progress)
    {
        var levelStatuses = new Dictionary<string, List<LevelStatus>>();
        foreach (var pack in LevelPacks.Packs)
        {
            var statuses = progress.GetPack(pack.Sku, 0);
            if (statuses.Count <= 0)
            {
                continue;
            }
            levelStatuses.Add(pack.Sku, statuses);
        }
        writer.Write(levelStatuses.Count);
        foreach (var pair in levelStatuses)
        {
            var sku = pair.Key;
            var statusList = pair.Value;
            writer.Write(sku);
            writer.Write(statusList.Count);
            foreach (var status in statusList)
            {
                writer.Write(status.BestMoves);
                writer.Write(status.Stars);
            }
        }
    }

    public PlayerProgress ParsePlayerProgress(byte[] bytes)
    {
        // An empty array yields null rather than empty progress; a truncated array makes the
        // reader throw EndOfStreamException.
        if (bytes.Length == 0)
        {
            return null;
        }
        using (var stream = new MemoryStream(bytes))
        {
            var reader = new BinaryReader(stream);
            var parserVersion = reader.ReadInt32();
            return ParsePlayerProgress(reader, parserVersion);
        }
    }

    public byte[] PackPlayerProgress(PlayerProgress progress)
    {
        using (var stream = new MemoryStream())
        {
            var writer = new BinaryWriter(stream);
            writer.Write(ParserVersion);
            PackPlayerProgress(writer, progress);
            // Flush pushes buffered bytes into the stream before ToArray copies it.
            writer.Flush();
            return stream.ToArray();
        }
    }
}
