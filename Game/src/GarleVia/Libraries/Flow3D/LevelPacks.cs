/*
 * Holds the static catalogue of puzzle packs: the fixed Packs array, three time trial entries and
 * a CustomPacks list filled at runtime, for example by DailyPuzzlesManager. AllPacks joins Packs
 * and the time trial entries once and keeps the result. GetBySku searches that list first and then
 * CustomPacks, and GetPacksByLevel filters it by DailyDifficulty and caches the result per value.
 * Each Entry hands out levels through LevelProvider, which uses a custom delegate when one is set
 * and otherwise parses the pack's binary resource. Awake sets the current instance and computes
 * Info from Packs alone, and the star and puzzle count properties read Info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarleVia.Utils;
using GarleVia.Utils.Extensions;
using I2.Loc;
using UnityEngine;

namespace GarleVia.Libraries.Flow3D
{
	public class LevelPacks : MonoBehaviour
	{
		public static LevelPacks current;

		/// <summary>
		/// The localized description format for pack descriptions.
		/// </summary>
		public const string PackDescriptionLocFormat = "Pack/{0}_Description";

		public const string ResourceTextLevelsPathFormat = "level_{0}";
		/// <summary>
		/// The default LevelProvider fills this format with the pack sku, so "starter" loads the
		/// resource "pk_starter".
		/// </summary>
		public const string ResourceBinaryLevelsPathFormat = "pk_{0}";

		/// <summary>
		/// The format string for 'binary encoded' local puzzle packs.
		/// </summary>
		public const string ResourceBinaryDailyLevelsPathFormat = "pkdaily_{0}";

		//Time trial packs are added last in the list as the level complete view depends on the last pack being Time Trial
		public static readonly LevelPacks.Entry timeTrialPack3x3 = new LevelPacks.Entry("TimeTrial_3x3", "tt_1") {LevelCount = 200, DailyDifficulty = 1};
		/// <summary>
		/// These entries share DailyDifficulty values 1 to 3 with regular packs. GetPacksByLevel
		/// therefore returns them alongside those packs.
		/// </summary>
		public static readonly LevelPacks.Entry timeTrialPack4x4 = new LevelPacks.Entry("TimeTrial_4x4", "tt_2") {LevelCount = 200, DailyDifficulty = 2};
		public static readonly LevelPacks.Entry timeTrialPack5x5 = new LevelPacks.Entry("TimeTrial_5x5", "tt_3") {LevelCount = 200, DailyDifficulty = 3};

		public static LevelPacks.Entry[] timeTrialPacks
		{
			get
			{
				// A new array is built on each read, but it holds the same three Entry instances
				// every time.
				return new[] { timeTrialPack3x3, timeTrialPack4x4, timeTrialPack5x5 };
			} 
		}
		
		// Static variables are a little more up-to-date than the 'current' instance, that only has them
		// loaded when it's enabled in the hierarchy.
		public static List<LevelPacks.Entry> AllPacks
		{
			get
			{
				// The list is built on first access and reused after that. It never includes
				// CustomPacks, which is why GetBySku searches that list separately.
				if (_allPacks != null)
					return _allPacks;
				
				// Time trial entries are appended after Packs, keeping them at the end of the
				// list.
				_allPacks = Packs.Concat(timeTrialPacks).ToList();
				return _allPacks;
			}
		}

		/// <summary>
		/// Unity serializes only the public fields here. The private description and level provider
		/// are not serialized.
		/// </summary>
		[Serializable]
		public sealed class Entry
		{
			public string Sku;
			public string Title;
			/// <summary>
			/// The level count is set by hand for each pack and is not read from the resource data.
			/// </summary>
			public int LevelCount;
			public int DailyDifficulty;
			public Color Color;
			public bool Additional;
			public PackCategory Category;
			public int StarsToUnlock;

			private string _description;

			private Func<int, CubePuzzle> _levelProvider;

			public Entry()
			{
			}

			/// <summary>
			/// When color is left out, default(Color) gives all components zero.
			/// </summary>
			public Entry(string title, string sku, Color color = default(Color))
			{
				Title = title;
				Sku = sku;
				Color = color;
			}

			public string Description
			{
				get
				{
					// When no description is set, the text is looked up under
					// "Pack/<sku>_Description", for example "Pack/starter_Description". Assigning
					// null brings the lookup back.
					return _description ?? ScriptLocalization.Get(string.Format(PackDescriptionLocFormat, Sku));
				}
				set { _description = value; }
			}

			public Func<int, CubePuzzle> LevelProvider
			{
				get
				{
					if (_levelProvider != null)
						return _levelProvider;
					// The default provider loads and parses the resource on every call, so each
					// call returns a freshly parsed puzzle. If the resource is missing,
					// Resources.Load gives null and reading bytes throws.
					return level =>
					{
						var asset = (TextAsset) Resources.Load(string.Format(ResourceBinaryLevelsPathFormat, Sku));
						using (var stream = new MemoryStream(asset.bytes))
						{
							return PuzzleParser.ParseLevelBinary(stream, level);
						}
					};
				}
				// DailyPuzzlesManager sets this to its own method so that levels come from its
				// daily list.
				set { _levelProvider = value; }
			}

			public CubePuzzle GetLevel(int level)
			{
				// The level index is passed through unchanged, so range checks are left to the
				// provider.
				return LevelProvider(level);
			}
		}

		public static readonly Entry[] Packs = {
			new Entry("Starter", "starter", new Color(0.24f, 0.86f, 0.13f))
			{
				LevelCount = 150,
				DailyDifficulty = 1
			},
			new Entry("Easy", "simple", new Color(0.25f, 0.55f, 1f))
			{
				Description = "3x3 - 4x4",
				LevelCount = 150,
				DailyDifficulty = 1
			},
			new Entry("Medium", "easy", new Color(0.96f, 0.66f, 0.04f))
			{
				Description = "4x4",
				LevelCount = 150,
				DailyDifficulty = 2
			},
			new Entry("Medium 2", "easy_2", new Color(0.96f, 0.66f, 0.04f))
			{
				Description = "3x3 - 4x4",
				LevelCount = 150,
				DailyDifficulty = 2, Additional = true
			},
			new Entry("Hard", "medium", new Color(0.87f, 0.11f, 0.11f))
			{
				Description = "4x4 - 5x5",
				LevelCount = 150,
				DailyDifficulty = 3
			},
			new Entry("Hard 2", "medium_2", new Color(0.87f, 0.11f, 0.11f))
			{
				Description = "4x4 - 5x5",
				LevelCount = 150,
				DailyDifficulty = 3, Additional = true
			},
			new Entry("Master", "hard", new Color(0.3f, 0.8f, 1f))
			{
				Description = "5x5",
				LevelCount = 150,
				DailyDifficulty = 3
			},
			new Entry("Master 2", "hard_2", new Color(0.3f, 0.8f, 1f))
			{
				Description = "5x5",
				LevelCount = 120,
				DailyDifficulty = 3, Additional = true
			},
			new Entry("Expert", "expert", new Color(0.0627451f, 0.7058824f, 0.29803923f))
			{
				LevelCount = 150,
				DailyDifficulty = 3
			},
			new Entry("Tricky", "challenge", new Color32(0xff, 0xff, 0x00, 0xff))
			{
			  Description = "3x3 - 5x5",
			  LevelCount = 100,
			},
			new Entry("Random", "random", new Color(1f, 0f, 0.89f))
			{
				LevelCount = 150
			},
			new Entry("Lost Levels", "lost", new Color32(0x71, 0xEA, 0x2B, 0xff))
			{
				LevelCount = 150,
				Additional = true
			},

			// Cube Down packs
			new Entry("Easy", "6s_2x2", new Color32(0x00,0xff,0xff,0xff))
			{
				Category = PackCategory.SixSides,
				Description = "2x2x2",
				LevelCount = 150,
				DailyDifficulty = 11,
			},
			new Entry("Easy 2", "6s_2x2_2", new Color32(0x00,0xff,0xff,0xff))
			{
				Category = PackCategory.SixSides,
				Description = "2x2x2",
				LevelCount = 150,
				DailyDifficulty = 11, 
				Additional = true
			},
			new Entry("Medium", "6s_3x3_medium", new Color32(0xdb,0x94,0x3a,0xff))
			{
				Category = PackCategory.SixSides,
				Description = "3x3x3",
				LevelCount = 100,
				DailyDifficulty = 12
			},
			new Entry("Medium 2", "6s_3x3_medium_2", new Color32(0xdb,0x94,0x3a,0xff))
			{
				Category = PackCategory.SixSides,
				Description = "3x3x3",
				LevelCount = 100,
				DailyDifficulty = 12, 
				Additional = true
			},
			new Entry("Hard", "6s_3x3_hard", new Color32(0xff,0x00,0x00,0xff))
			{
				Category = PackCategory.SixSides,
				Description = "3x3x3",
				LevelCount = 100,
				DailyDifficulty = 13
			},
			new Entry("Hard 2", "6s_3x3_hard_2", new Color32(0xff,0x00,0x00,0xff))
			{
				Category = PackCategory.SixSides,
				Description = "3x3x3",
				LevelCount = 100,
				DailyDifficulty = 13, 
				Additional = true
			},
			new Entry("Master", "6s_4x4_master", new Color32(0xb4,0x00,0xff,0xff))
			{
				Category = PackCategory.SixSides,
				Description = "4x4x4",
				LevelCount = 100,
				DailyDifficulty = 14
			},
		};

		/// <summary>
		/// Entries added here are found by GetBySku. They are left out of AllPacks, GetPacksByLevel
		/// and Info.
		/// </summary>
		public static readonly List<Entry> CustomPacks = new List<Entry>();
		
		/// <summary>
		/// The cached lists are shared with callers, so changing a returned list changes what later
		/// calls return.
		/// </summary>
		private static readonly Dictionary<int, List<Entry>> _packsByLevel = new Dictionary<int, List<Entry>>();
		private static List<Entry> _allPacks;

		private void Awake()
		{
			current = this;

			// Info covers only Packs, so time trial and custom packs don't count toward the totals
			// below.
			Info = LevelPacksMetadata.ComputeFromPackList(Packs);
		}

		public static LevelPacksMetadata Info { get; private set; }

		public static int TotalStars { get { return Info.TotalStars; } }
		public static int TotalStarsFreeOnly { get { return Info.TotalStarsFreeOnly; } }

		public static int TotalPuzzleCount { get { return Info.TotalPuzzleCount; } }
		public static int TotalPuzzleCount_FreeOnly { get { return Info.TotalPuzzleCount_FreeOnly; } }

		// Find a pack by sku. An entry is returned if there is a match in the known packs.
		public static Entry GetBySku(string sku)
		{
			// If a sku appears in both lists, the AllPacks entry wins. If it matches nothing, null
			// is returned.
			return AllPacks.FirstOrDefault(p => p.Sku == sku) ?? CustomPacks.FirstOrDefault(p => p.Sku == sku);
		}

		public static LevelPacks.Entry GetTimeTrialPack(int level)
		{
			// Only difficulties 1 to 3 have a time trial pack, and any other value gives null.
			switch (level)
			{
				case 1:
					return timeTrialPack3x3;
				case 2:
					return timeTrialPack4x4;
				case 3:
					return timeTrialPack5x5;
				default:
					return null;
			}
		}

		// Find all the pack in the 'known packs' list with a given difficulty level (daily puzzle level).
		// The results are cached until the game restarts.
		public static List<Entry> GetPacksByLevel(int level)
		{
			// ToList never returns null, so once a level has been stored, even an empty result is
			// reused without filtering again.
			var found = _packsByLevel.GetOrDefault(level);
			if (found == null)
			{
				found = AllPacks.Where(p => p.DailyDifficulty == level).ToList();
				_packsByLevel[level] = found;
			}

			return found;
		}
	}
}
