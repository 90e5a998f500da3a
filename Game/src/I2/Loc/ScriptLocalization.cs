/*
 * Gives typed, read-only access to localized strings: each property looks up a fixed term key on
 * every read through Get, which forwards to LocalizationManager.GetTermTranslation. Nested classes
 * group keys that carry a category prefix, so Format.Version reads the term "Format/Version".
 * Nothing is cached here, so a property returns whatever the manager yields for the current
 * language at the moment it is read.
 */
namespace I2.Loc
{
public static class ScriptLocalization
{
	/// <summary>
	/// Applies the right-to-left fix only when the current language is RTL, passing 0 as
	/// maxLineLengthForRTL and false for ignoreNumbers.
	/// </summary>
	public static string Get(string Term) { return LocalizationManager.GetTermTranslation(Term, LocalizationManager.IsRight2Left, 0, false); }
	/// <summary>
	/// Lets the caller force or skip the RTL fix regardless of the current language; the other
	/// arguments keep the defaults.
	/// </summary>
	public static string Get(string Term, bool FixForRTL) { return LocalizationManager.GetTermTranslation(Term, FixForRTL, 0, false); }
	public static string Get(string Term, bool FixForRTL, int maxLineLengthForRTL) { return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, false); }
	/// <summary>
	/// Full form; every shorter overload ends up with the same GetTermTranslation call.
	/// </summary>
	public static string Get(string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreNumbers) { return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers); }
	
		/// <summary>
		/// Property names are the keys with spaces, dots and dashes replaced by underscores, e.g.
		/// "All-Access Pass" becomes All_Access_Pass; the key string, not the name, is what gets
		/// looked up.
		/// </summary>
		public static string A_Game_By____ {get { return Get("A Game By ..."); }}
		public static string All_Access_Pass {get { return Get("All-Access Pass"); }}
		public static string All_Access_Pass_Description {get { return Get("All-Access Pass Description"); }}
		public static string Bonus_Packs {get { return Get("Bonus Packs"); }}
		public static string Bridges {get { return Get("Bridges"); }}
		public static string Button_6_Sides {get { return Get("Button 6 Sides"); }}
		public static string Button_Classic {get { return Get("Button Classic"); }}
		public static string Buy {get { return Get("Buy"); }}
		public static string Cancel {get { return Get("Cancel"); }}
		public static string Challenge {get { return Get("Challenge"); }}
		public static string Cloud_Sync {get { return Get("Cloud Sync"); }}
		public static string Daily_Hint_Notification_Message {get { return Get("Daily Hint Notification Message"); }}
		public static string Daily_Puzzles {get { return Get("Daily Puzzles"); }}
		public static string Easy {get { return Get("Easy"); }}
		public static string Email {get { return Get("Email"); }}
		public static string Free_Hint {get { return Get("Free Hint"); }}
		public static string Hard {get { return Get("Hard"); }}
		public static string Hints {get { return Get("Hints"); }}
		/// <summary>
		/// Font names are looked up as terms like any other text, so the returned value comes from
		/// the current language's entry.
		/// </summary>
		public static string Lato_Bold {get { return Get("Lato-Bold"); }}
		public static string Lato_Regular {get { return Get("Lato-Regular"); }}
		public static string Medium {get { return Get("Medium"); }}
		public static string Moves {get { return Get("Moves"); }}
		public static string No_Hints_Left {get { return Get("No Hints Left"); }}
		public static string No_Thanks {get { return Get("No Thanks"); }}
		public static string Notification_Message {get { return Get("Notification Message"); }}
		public static string Notification_Message_Daily_Puzzles {get { return Get("Notification Message Daily Puzzles"); }}
		public static string Notification_Title {get { return Get("Notification Title"); }}
		public static string OK {get { return Get("OK"); }}
		public static string Play {get { return Get("Play"); }}
		public static string Purchase_Removes_Ads {get { return Get("Purchase Removes Ads"); }}
		public static string Rate_App {get { return Get("Rate App"); }}
		public static string Reset_Progress {get { return Get("Reset Progress"); }}
		public static string Reset_Progress_Confirm_Message {get { return Get("Reset Progress Confirm Message"); }}
		public static string Restore_purchases {get { return Get("Restore purchases"); }}
		public static string Share_Message {get { return Get("Share Message"); }}
		public static string Store {get { return Get("Store"); }}
		public static string Unlock_Following_Packs {get { return Get("Unlock Following Packs"); }}
	
	/// <summary>
	/// Nested classes call ScriptLocalization.Get explicitly and put the category prefix in the
	/// key, while the property name leaves it out.
	/// </summary>
	public static class External
	{
		public static string Complete_all_free_packs {get { return ScriptLocalization.Get("External/Complete all free packs"); }}
		public static string Get_3_Stars_All_Free {get { return ScriptLocalization.Get("External/Get 3 Stars All Free"); }}
		public static string Get_3_Stars_All_Free_2x {get { return ScriptLocalization.Get("External/Get 3 Stars All Free 2x"); }}
		public static string Get_3_Stars_All_Paid {get { return ScriptLocalization.Get("External/Get 3 Stars All Paid"); }}
		public static string Star_Count_Format {get { return ScriptLocalization.Get("External/Star Count Format"); }}
		public static string Time_Trial_One_Each {get { return ScriptLocalization.Get("External/Time Trial One Each"); }}
		public static string Total_Stars {get { return ScriptLocalization.Get("External/Total Stars"); }}
		public static string Unlock_All_Packs {get { return ScriptLocalization.Get("External/Unlock All Packs"); }}
	}
	
	/// <summary>
	/// These return only the translated text; no values are substituted into it here.
	/// </summary>
	public static class Format
	{
		public static string And_X_More {get { return ScriptLocalization.Get("Format/And X More"); }}
		public static string Best_Score {get { return ScriptLocalization.Get("Format/Best Score"); }}
		public static string Get_Stars_To_Unlock {get { return ScriptLocalization.Get("Format/Get Stars To Unlock"); }}
		public static string Level_Number {get { return ScriptLocalization.Get("Format/Level Number"); }}
		public static string Puzzle_Count {get { return ScriptLocalization.Get("Format/Puzzle Count"); }}
		public static string Rate_App_Dialog_Message {get { return ScriptLocalization.Get("Format/Rate App Dialog Message"); }}
		public static string Rate_App_Dialog_Title {get { return ScriptLocalization.Get("Format/Rate App Dialog Title"); }}
		public static string Time_1_Minute {get { return ScriptLocalization.Get("Format/Time 1 Minute"); }}
		public static string Time_Minutes {get { return ScriptLocalization.Get("Format/Time Minutes"); }}
		public static string Time_Seconds {get { return ScriptLocalization.Get("Format/Time Seconds"); }}
		public static string Time_Trial_Result {get { return ScriptLocalization.Get("Format/Time Trial Result"); }}
		public static string Version {get { return ScriptLocalization.Get("Format/Version"); }}
	}
	
	public static class Pack
	{
		/// <summary>
		/// These keys keep their lowercase, underscore-joined form, so the property names match
		/// them exactly.
		/// </summary>
		public static string daily_Description {get { return ScriptLocalization.Get("Pack/daily_Description"); }}
		public static string expert_Description {get { return ScriptLocalization.Get("Pack/expert_Description"); }}
		public static string lost_Description {get { return ScriptLocalization.Get("Pack/lost_Description"); }}
		public static string random_Description {get { return ScriptLocalization.Get("Pack/random_Description"); }}
		public static string starter_Description {get { return ScriptLocalization.Get("Pack/starter_Description"); }}
	}
	
	/// <summary>
	/// The key prefix contains a space ("Screen Title/"), while the class name uses an underscore.
	/// </summary>
	public static class Screen_Title
	{
		public static string Packs {get { return ScriptLocalization.Get("Screen Title/Packs"); }}
		public static string Time_Trial {get { return ScriptLocalization.Get("Screen Title/Time Trial"); }}
	}
	
	public static class Script
	{
		public static string New_Record {get { return ScriptLocalization.Get("Script/New Record"); }}
		public static string Puzzle_Perfect {get { return ScriptLocalization.Get("Script/Puzzle Perfect"); }}
		public static string Puzzle_Solved {get { return ScriptLocalization.Get("Script/Puzzle Solved"); }}
		public static string Sorry_No_Videos_Available {get { return ScriptLocalization.Get("Script/Sorry No Videos Available"); }}
		public static string Time_Elapsed {get { return ScriptLocalization.Get("Script/Time Elapsed"); }}
	}
	
}
}
