/*
 * Theme and sound choices; AvatarClass is a bit set, and the other enums are plain numbered lists.
 */
using System;
using PokerGameServer;

namespace PokerGame
{
	/// <summary>
	/// Gender uses bits 1 and 2 and age uses bits 16, 32 and 64, so one value can hold both, e.g.
	/// Female | _30_45 = 2 | 32 = 34.
	/// </summary>
	[Flags]
	public enum AvatarClass
	{
		Male = 0b1,
		Female = 0b10,

		_18_30 = 0b10000,
		_30_45 = 0b100000,
		_45 = 0b1000000,
	}

	/// <summary>
	/// Numbering starts at 1, so default(CardBack) is 0 and matches no member; the same holds for
	/// CardsSeries and CardsTheme.
	/// </summary>
	public enum CardBack
	{
		card_back_1 = 1,
		card_back_2 = 2,
		card_back_3 = 3,
		card_back_4 = 4,
		card_back_5 = 5,
		card_back_6 = 6,
		card_back_7 = 7
	}

	public enum CardsSeries
	{
		Community = 1,
		Serie1 = 2,
		Serie2 = 3
	}

	public enum CardsTheme
	{
		ClassicBold = 1,
		BigCard = 2,
		FourColor = 3,
		Modern = 4,
		Classic = 5,
		Slick = 6,
		OldSchool = 7,
		BlackRed = 8
	}

	public enum SoundName
	{
		Chip = 0,
		AllInForce = 1,
		AllIn = 2,
		Fold = 3,
		Check = 4,
		Call = 5,
		Bet = 6,
		Raise = 7,
		AllInVoice = 8,
		FoldVoice = 9,
		CheckVoice = 10,
		CallVoice = 11,
		BetVoice = 12,
		RaiseVoice = 13,
		ShufflingCards = 14,
		Congratulation = 15,
		Showdown = 16,
		DealCard = 17,
		YourTurn = 18,
		WaitingOver = 19,
		Buzzer = 20,
		TimeRunning = 21,
		Timebank = 22,
		WinnerSound = 23,
		Notification = 24
	}

	public enum TournamentChange
	{
		Chips = 1
	}
}
