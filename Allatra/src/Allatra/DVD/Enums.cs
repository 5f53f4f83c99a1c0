/*
 * Defines integer enumerations for DVD playback: domains, menus, stream kinds, errors and
 * warnings, display and compression modes, audio, karaoke, subpicture and text attributes, speaker
 * positions and languages. Every enum carries [Flags], but most use consecutive or gapped small
 * numbers that name one state each, so combining them with | can land on another member. Only
 * tStreamType, tFramerateFlags, tDvdKaraokeDownmix, tDvdKaraokeContents and tSpeakerPosition give
 * each member its own bit. Enums without a zero member leave default(T) as an unnamed 0.
 */
using System;

namespace Allatra.DVD
{
	/// <summary>
	/// Values 1 to 5 are consecutive, so | mixes them: Title_Domain (4) | FirstPlay_Domain (1) is
	/// 5, which is Stop_Domain, and Stop_Domain.HasFlag(FirstPlay_Domain) is true.
	/// </summary>
	[Flags()]
	public enum tDomain
	{
		FirstPlay_Domain = 1,
		Stop_Domain = 5,
		Title_Domain = 4,
		VideoManagerMenu_Domain = 2,
		VideoTitleSetMenu_Domain = 3
	}

	/// <summary>
	/// Starts at 2 with nothing at 0 or 1; Title (2) | Root (3) is 3, the same as Root alone.
	/// </summary>
	[Flags()]
	public enum tMenuID
	{
		Chapter = 7,
		Angle = 6,
		Audio = 5,
		Subpicture = 4,
		Title = 2,
		Root = 3
	}

	[Flags()]
	public enum tStreamType
	{
		Audio = 2,
		Subpicture = 4,
		Video = 1
	}

	/// <summary>
	/// Values run 1 to 8 with no zero, so default(tDvdError) matches no member and Enum.IsDefined
	/// reports false for it.
	/// </summary>
	[Flags()]
	public enum tDvdError
	{
		IncompatibleDiscAndDecoderRegions = 8,
		IncompatibleSystemAndDecoderRegions = 7,
		MacrovisionFail = 6,
		LowParentalLevel = 5,
		InvalidDiscRegion = 4,
		InvalidDVD1_0Disc = 3,
		CopyProtectFail = 2,
		Unexpected = 1
	}

	[Flags()]
	public enum tPreferredDisplayMode
	{
		Display_4x3_Letterbox = 3,
		Display_4x3_Panscan_PREFERRED = 2,
		Display_16x9 = 1,
		Content_Default = 0
	}

	[Flags()]
	public enum tVideoCompression
	{
		Compression_MPEG2 = 2,
		Compression_MPEG1 = 1,
		Compression_Other = 0
	}

	/// <summary>
	/// AC3 is 0, so an unset field of this type reads as AC3, not as Other (8).
	/// </summary>
	[Flags()]
	public enum tAudioFormat
	{
		Other = 8,
		SDDS = 7,
		DTS = 6,
		LPCM = 5,
		MPEG2_DRC = 4,
		MPEG2 = 3,
		MPEG1_DRC = 2,
		MPEG1 = 1,
		AC3 = 0
	}

	[Flags()]
	public enum tAudioAppMode
	{
		Other = 3,
		Surround = 2,
		Karaoke = 1,
		None = 0
	}

	[Flags()]
	public enum tDvdKaraokeAssignment
	{
		DVD_LRM12 = 7,
		DVD_LR12 = 6,
		DVD_LRM1 = 5,
		DVD_LR1 = 4,
		DVD_LRM = 3,
		DVD_LR = 2
	}

	[Flags()]
	public enum tSubpictureCoding
	{
		Other = 2,
		Extended = 1,
		RunLength = 0
	}

	[Flags()]
	public enum tSubpictureType
	{
		Other = 2,
		NotSpecified = 0,
		Language = 1
	}

	[Flags()]
	public enum tTitleAppMode
	{
		Other = 3,
		Karaoke = 1,
		NotSpecified = 0
	}

	[Flags()]
	public enum tTextCharSet
	{
		ShiftJIS_Kanji_Roman_Katakana = 4,
		ISO8859_1 = 3,
		JIS_Roman_Kanji = 2,
		ISO646 = 1,
		Unicode = 0
	}

	/// <summary>
	/// Members come in groups with holes: 1–5, 16–18, 32, 48–49 and 56–82, where 61, 62, 69, 70, 77
	/// and 78 are unnamed; casting such a number gives a value Enum.IsDefined rejects.
	/// </summary>
	[Flags()]
	public enum tTextStringType
	{
		Other_Take = 82,
		Other_Cut = 81,
		Other_Scene = 80,
		Title_Orig_Other = 79,
		Title_Orig_Song = 76,
		Title_Orig_Album = 75,
		Title_Orig_Video = 74,
		Title_Orig_Movie = 73,
		Title_Orig_Series = 72,
		Title_Sub_Other = 71,
		Title_Sub_Song = 68,
		Title_Sub_Album = 67,
		Title_Sub_Video = 66,
		Title_Sub_Movie = 65,
		Title_Sub_Series = 64,
		Title_Other = 63,
		Title_Song = 60,
		Title_Album = 59,
		Title_Video = 58,
		Title_Movie = 57,
		Title_Series = 56,
		General_Comments = 49,
		General_Name = 48,
		Channel_Audio = 32,
		Stream_Angle = 18,
		Stream_Subpicture = 17,
		Stream_Audio = 16,
		Struct_Cell = 5,
		Struct_PartOfTitle = 4,
		Struct_ParentalID = 3,
		Struct_Title = 2,
		Struct_Volume = 1
	}

	[Flags()]
	public enum tAudioLangExtension
	{
		DirectorComments2 = 4,
		DirectorComments1 = 3,
		VisuallyImpaired = 2,
		Captions = 1,
		NotSpecified = 0
	}

	/// <summary>
	/// Three groups of normal, big and children run 1–3, 5–7 and 13–15, with Forced at 9; 4, 8 and
	/// 10 to 12 are unnamed.
	/// </summary>
	[Flags()]
	public enum tSubpictureLangExtension
	{
		DirectorComments_Children = 15,
		DirectorComments_Big = 14,
		DirectorComments_Normal = 13,
		Forced = 9,
		CC_Children = 7,
		CC_Big = 6,
		CC_Normal = 5,
		Caption_Children = 3,
		Caption_Big = 2,
		Caption_Normal = 1,
		NotSpecified = 0
	}

	/// <summary>
	/// Unknown is −1, not 0, so default(tDiscSide) is SideA and an unset field never reads as
	/// Unknown.
	/// </summary>
	[Flags()]
	public enum tDiscSide
	{
		SideB = 1,
		SideA = 0,
		Unknown = -1
	}

	[Flags()]
	public enum tDvdWarning
	{
		SubpictureFormatNotSupported = 22,
		AudioFormatNotSupported = 21,
		VideoFormatNotSupported = 20,
		FileReadFailed = 6,
		FileSeekFailed = 5,
		FileOpenFailed = 4,
		IllegalNavigationCommand = 3,
		InvalidDVD1_0Disc = 1
	}

	/// <summary>
	/// One bit per member, so a rate and its modifiers combine: Flag30fps | FlagDropFrame is 6.
	/// </summary>
	[Flags()]
	public enum tFramerateFlags
	{
		FlagInterpolated = 8,
		FlagDropFrame = 4,
		Flag30fps = 2,
		Flag25fps = 1
	}

	/// <summary>
	/// Left-speaker bits are 4, 8 and 16 and right-speaker bits 1024, 2048 and 4096, each right
	/// value 256 times its left one; Channel 2 to both speakers is 4 | 1024 = 1028.
	/// </summary>
	[Flags()]
	public enum tDvdKaraokeDownmix
	{
		Channel4ToRightSpeaker = 4096,
		Channel3ToRightSpeaker = 2048,
		Channel2ToRightSpeaker = 1024,
		Channel4ToLeftSpeaker = 16,
		Channel3ToLeftSpeaker = 8,
		Channel2ToLeftSpeaker = 4
	}

	/// <summary>
	/// Eight single bits from 1 to 128, so any combination fits one byte; all of them together is
	/// 255.
	/// </summary>
	[Flags()]
	public enum tDvdKaraokeContents
	{
		SoundEffectB = 128,
		SoundEffectA = 64,
		GuideMelodyB = 32,
		GuideMelodyA = 16,
		GuideMelody2 = 8,
		GuideMelody1 = 4,
		GuideVocal2 = 2,
		GuideVocal1 = 1
	}

	/// <summary>
	/// Each member is a distinct bit; Top (2048) is listed out of order, and Left | Right | Center
	/// is 7.
	/// </summary>
	[Flags()]
	public enum tSpeakerPosition
	{
		Side_Right = 1024,
		Side_Left = 512,
		Surround_Mono = 256,
		RightOfCenter = 128,
		LeftOfCenter = 64,
		Subwoofer = 32,
		Surround_Right = 16,
		Surround_Left = 8,
		Center = 4,
		Top = 2048,
		Right = 2,
		Left = 1
	}

	/// <summary>
	/// VideoTitleSetMenu_Stream (1025) is VideoManagerMenu_Stream (1024) plus bit 1, so
	/// HasFlag(VideoManagerMenu_Stream) is true for both and only == tells them apart.
	/// </summary>
	[Flags()]
	public enum tStreamDataType
	{
		VideoTitleSetMenu_Stream = 1025,
		VideoManagerMenu_Stream = 1024,
		Current_Stream = 2048,
		Default_AudioStream = 15
	}

	/// <summary>
	/// Upper (1) | Lower (2) is 3, which equals Left, so each value is one direction, not a mask.
	/// </summary>
	[Flags()]
	public enum tRelativeButton
	{
		Lower = 2,
		Upper = 1,
		Right = 4,
		Left = 3
	}

	/// <summary>
	/// Unknown is the only zero member and the default; every other value is 1025 or higher.
	/// </summary>
	[Flags()]
	public enum tLanguages
	{
		Ukrainian = 1058,
		Turkish = 1055,
		Thai = 1054,
		Swedish_Finland = 2077,
		Swedish = 1053,
		Swahili = 1089,
		Spanish_Venezuela = 8202,
		Spanish_Uruguay = 14346,
		Spanish_Traditional_Sort = 1034,
		Spanish_Puerto_Rico = 20490,
		Spanish_Peru = 10250,
		Spanish_Paraguay = 15370,
		Spanish_Panama = 6154,
		Spanish_Nicaragua = 19466,
		Spanish_ModernSort = 3082,
		Spanish_Mexican = 2058,
		Spanish_Honduras = 18442,
		Spanish_Guatemala = 4106,
		Spanish_El_Salvador = 17418,
		Spanish_Ecuador = 12298,
		Spanish_Dominican_Republic = 7178,
		Spanish_CostaRica = 5130,
		Spanish_Colombia = 9226,
		Spanish_Chile = 13322,
		Spanish_Bolivia = 16394,
		Spanish_Argentina = 11274,
		Slovenian = 1060,
		Slovak = 1051,
		Serbian_Latin = 2074,
		Serbian_Cyrillic = 3098,
		Russian = 1049,
		Romanian = 1048,
		Portuguese_Portugal = 2070,
		Portuguese_Brazil = 1046,
		Polish = 1045,
		Norwegian_Nynorsk = 2068,
		Norwegian_Bokmal = 1044,
		Malay_Brunei = 2110,
		Malay_Malaysian = 1086,
		Lithuanian = 1063,
		Latvian = 1062,
		Korean_Johab = 2066,
		Korean = 1042,
		Japanese = 1041,
		Italian_Swiss = 2064,
		Italian_Standard = 1040,
		Indonesian = 1057,
		Icelandic = 1039,
		Hungarian = 1038,
		Hebrew = 1037,
		Greek = 1032,
		German_Swiss = 2055,
		German_Standard = 1031,
		German_Luxembourg = 4103,
		German_Liechtenstein = 5127,
		German_Austrian = 3079,
		French_Swiss = 4108,
		French_Standard = 1036,
		French_Luxembourg = 5132,
		French_Canadian = 3084,
		French_Belgian = 2060,
		Finnish = 1035,
		Farsi = 1065,
		Faeroese = 1080,
		Estonian = 1061,
		English_United_States = 1033,
		English_United_Kingdom = 2057,
		English_Trinidad = 11273,
		English_South_Africa = 7177,
		English_New_Zealand = 5129,
		English_Jamaica = 8201,
		English_Ireland = 6153,
		English_Caribbean = 9225,
		English_Canadian = 4105,
		English_Belize = 10249,
		English_Australian = 3081,
		Dutch_Standard = 1043,
		Dutch_Belgian = 2067,
		Danish = 1030,
		Czech = 1029,
		Croatian = 1050,
		Chinese_Taiwan = 1028,
		Chinese_Singapore = 4100,
		Chinese_PRC = 2052,
		Chinese_Hong_Kong_SAR = 3076,
		Catalan = 1027,
		Bulgarian = 1026,
		Belarusian = 1059,
		Basque = 1069,
		Arabic_Yemen = 9217,
		Arabic_U_A_E = 14337,
		Arabic_Tunisia = 7169,
		Arabic_Syria = 10241,
		Arabic_Saudi_Arabia = 1025,
		Arabic_Qatar = 16385,
		Arabic_Oman = 8193,
		Arabic_Morocco = 6145,
		Arabic_Libya = 4097,
		Arabic_Lebanon = 12289,
		Arabic_Kuwait = 13313,
		Arabic_Jordan = 11265,
		Arabic_Iraq = 2049,
		Arabic_Egypt = 3073,
		Arabic_Bahrain = 15361,
		Arabic_Algeria = 5121,
		Albanian = 1052,
		Afrikaans = 1078,
		Unknown = 0
	}
}
