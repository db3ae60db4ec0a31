/*
 * Holds the standings of one networked tournament in a thread-safe map from player id to a
 * PositionPlayerChips row. ProcessTournamentInformation fills and merges that map, and
 * RecalculatePosition then ranks it. Server messages come in through QueueMessage, which updates
 * the summary for game start and blind level and hands each message to the matching Table held by
 * the CPGE sender, or to every table when the message has no table id. A second map caches the
 * Player objects seen at those tables so bounty updates reach them. The standings can be
 * enumerated and raise a Reset collection change on the UI dispatcher after each information
 * update.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using PokerGameServer;
using PokerGameServer.Models;
using PokerGameServer.Annotations;

namespace PokerGame
{
	public class Tournament : INotifyPropertyChanged, IEnumerable<PositionPlayerChips>, INotifyCollectionChanged
	{
		private int _TableCount;

		//NOTE: If you want to add a Simple version of Tournament, do not inherit from this, but extract a new Base class from here first.
		//This class contains network stuff and should never be used for AI or simple client.
		public int Id { get { return Summary.Id; } }
		public int MyId { get; set; }
		public TournamentSummary Summary { get; set; }
		[CanBeNull]
		public List<PayoutStructure> Prizes { get; set; }

		public delegate void OnDataChangeHandler(Tournament sender, TournamentChange change);
		public event OnDataChangeHandler OnDataChange;

		/// <summary>
		/// Sorts players by table id so that each new id starts a new TableChips entry, skipping
		/// players with no table (id 0) or no chips. LowestChips starts at int.MaxValue so the
		/// first player sets it, while HighestChips starts at 0. For example, stacks of 800 and 200
		/// at table 4 give one entry with high 800, low 200 and two players.
		/// </summary>
		public List<TableChips> GetTablesChips()
		{
			List<TableChips> list = new List<TableChips>();
			TableChips table = null;
			foreach (PositionPlayerChips ppc in _Data.Values.OrderBy(p => p.IdTable))
			{
				if (ppc.IdTable == 0) continue;
				if (ppc.Chips == 0) continue;
				if (table == null || ppc.IdTable != table.IdTable)
				{
					table = new TableChips();
					table.IdTable = ppc.IdTable;
					table.LowestChips = int.MaxValue;
					list.Add(table);
				}
				table.HighestChips = Math.Max(table.HighestChips, ppc.Chips);
				table.LowestChips = Math.Min(table.LowestChips, ppc.Chips);
				table.NbPlayers++;
			}
			return list;
		}


		/// <summary>
		/// Builds a new collection on each call, holding the players at the given table who still
		/// have chips; players who later join or leave the table do not show in it.
		/// </summary>
		public MTObservableCollection<PositionPlayerChips> GetPlayersAtTable(int idTable)
		{
			MTObservableCollection<PositionPlayerChips> players = new MTObservableCollection<PositionPlayerChips>();
			foreach (PositionPlayerChips ppc in _Data.Values.Where(p => p.IdTable == idTable && p.Chips > 0))
			{
				players.Add(ppc);
			}
			return players;
		}


		/// <summary>
		/// Standings keyed by player id; this is what the class enumerates and ranks.
		/// </summary>
		private readonly ConcurrentDictionary<int, PositionPlayerChips> _Data = new ConcurrentDictionary<int, PositionPlayerChips>();
		/// <summary>
		/// Player objects seen at loaded tables, keyed by player id, refreshed on each table
		/// message and used to copy bounties.
		/// </summary>
		private readonly ConcurrentDictionary<int, Player> _Players = new ConcurrentDictionary<int, Player>();

		public Tournament(TournamentSummary summary, int myId)
		{
			Summary = summary;
			MyId = myId;
		}

		public bool CanTakeRebuy { get; set; }

		/// <summary>
		/// Counts the prize places whose amount equals the summary's ticket value; with no prizes
		/// known yet it returns 0.
		/// </summary>
		public int NbTokensGiven
		{
			get
			{
				List<PayoutStructure> prizes = Prizes;
				if (prizes == null) return 0;
				return prizes.Count(p => p.Amount == Summary.PrizeTicketValue);
			}
		}

		/// <summary>
		/// Handles the message at once on the calling thread rather than storing it.
		/// </summary>
		public void QueueMessage(ServerMsg msg, CPGE sender)
		{
			ProcessMessage(msg, sender);
		}

		private void ProcessMessage(ServerMsg msg, CPGE sender)
		{
			try
			{
				switch (msg.Type)
				{
					// Value carries the number of active players and Value2 a Unix start time;
					// after setting them, the standings are re-ranked and a Started change is
					// raised.
					case ServerMsgType.GameStart:
						Summary.NbPlayersActive = (int)msg.Value;
						Summary.DateStarting = Utility.UnixTimeToDateTime(msg.Value2);
						RecalculatePosition();
						OnPropertyChanged("Started");
						break;
					case ServerMsgType.BlindLevel:
						Summary.BlindLevel = (byte)msg.Value;
						break;
				}
				// A table id of 0 goes to every table some player is listed at, skipping tables
				// the sender has not loaded, and is then raised to the sender's own listeners.
				if (msg.IdTable == 0)
				{
					foreach (int idTable in _Data.Values.Select(p => p.IdTable).Distinct())
					{
						sender.GetTable(idTable)?.ProcessMessage(msg, sender);
					}
					sender.RaiseEvent(msg);
				}
				else
				{
					Table table = sender.GetTable(msg.IdTable);
					if (table != null)
					{
						table.ProcessMessage(msg, sender);
						// Once the table has handled the message, its seated players are copied
						// into the cache, replacing older objects with the same id.
						if (table.Info?.Players != null)
						{
							foreach (Player p in table.Info.Players)
							{
								if (p != null) _Players[p.Id] = p;
							}
						}
					}
					else
					{
						//This table is not loaded
						sender.RaiseEvent(msg);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure while handling is logged and swallowed, so one bad message does not
				// stop later ones.
				ExceptionLog.Log(string.Format("error while processing message {0}", msg), ex);
			}
		}

		public void ProcessTournamentInformation(TournamentInformation info)
		{
			if (info.Players != null)
			{
				// When the list holds every registered player it is taken as a full snapshot, and
				// the old standings are dropped, which also removes players no longer listed.
				// Otherwise the entries are merged into the existing ones.
				if (info.NbPlayerRegistered == info.Players.Count)
				{
					_Data.Clear();
				}
				foreach (PlayerInfo pi in info.Players)
				{
					PositionPlayerChips p;
					// The name is only set when the row is created; later updates change chips,
					// table, ending data and bounties.
					if (!_Data.TryGetValue(pi.IdPlayer, out p))
					{
						p = new PositionPlayerChips
						{
							Name = pi.Name,
							IdPlayer = pi.IdPlayer
						};
						_Data[pi.IdPlayer] = p;
					}
					p.Chips = pi.NbChips;
					p.IdTable = pi.IdTable;
					p.EndingPosition = pi.PositionEnded;
					p.EndingPrice = pi.EndingPrice;
					p.Bounty = pi.Bounty;
					p.BountyEarned = pi.BountyEarned;

					Player player;
					// Keeps the bounty on a cached table Player in step with the tournament data.
					if (_Players.TryGetValue(p.IdPlayer, out player))
					{
						player.Bounty = p.Bounty;
					}
				}
			}
			if (info.Prizes != null)
			{
				Prizes = info.Prizes;
				// Builds a slash-separated list of formatted prize amounts, for example three
				// prizes shown as 500/300/200 with their currency unit.
				Summary.PayoutsStr = string.Join("/", Prizes.Select(p => Formatting.FormatNumberWithUnit(p.Amount, Summary.Currency, FormatingMode.SkipDecimalIfZero)));
			}

			Summary.NbPlayerRegistered = info.NbPlayerRegistered;
			Summary.NbRebuyUsed = info.NbRebuyUsed;
			Summary.NbAddonUsed = info.NbAddonUsed;
			// Registration and the active count are derived from the standings, where active means
			// more than zero chips.
			Summary.ImRegistered = _Data.ContainsKey(MyId);
			Summary.NbPlayersActive = _Data.Values.Count(p => p.Chips > 0);
			RecalculatePosition();

			OnCollectionChanged(NotifyCollectionChangedAction.Reset);
		}

		public int TableCount
		{
			get { return _TableCount; }
			set
			{
				if (_TableCount != value)
				{
					_TableCount = value;
					OnPropertyChanged("TableCount");
				}
			}
		}

		private int _myPosition;

		public int MyPosition
		{
			get { return _myPosition; }
			private set
			{
				if (_myPosition != value)
				{
					_myPosition = value;
					OnPropertyChanged("MyPosition");
				}
			}
		}

		/// <summary>
		/// Ranks all rows by chips, highest first, breaking ties by ending position, and numbers
		/// them from 1. Eliminated players show their ending position instead, and equal non-zero
		/// stacks share the position of the first of them: stacks of 500, 500 and 300 give 1, 1 and
		/// 3. Each row is compared with the previous pass to set the arrow text and the up/down
		/// flags, and its current values are then stored as previous.
		/// </summary>
		private void RecalculatePosition()
		{
			int pos = 1;
			int tiePosition = 0;
			long tieChips = 0;
			foreach (PositionPlayerChips ppc in _Data.Values.OrderByDescending(ppc => ppc.Chips).ThenBy(ppc => ppc.EndingPosition))
			{
				ppc.Position = pos++;
				//Calculate display position
				if (ppc.EndingPosition != 0)
				{
					ppc.Position = ppc.EndingPosition;
				}
				else if (ppc.Chips == tieChips && tieChips != 0)
				{
					ppc.Position = tiePosition;
				}
				else
				{
					tiePosition = ppc.Position;
					tieChips = ppc.Chips;
				}
				if (ppc.IdPlayer == MyId)
				{
					MyPosition = ppc.Position;
				}
				// A positive change means a better rank: previous 5 and now 3 give a change of 2
				// and the text "3 (▲2)". Rows with no previous position just show the number.
				int change = ppc.PositionPrevious - ppc.Position;
				if (change == 0 || ppc.PositionPrevious == 0)
				{
					ppc.PositionText = ppc.Position.ToString();
				}
				else
				{
					ppc.PositionText = $"{ppc.Position} ({(change > 0 ? "▲" : "▼")}{Math.Abs(change)})";
				}

				ppc.PositionDown = (ppc.PositionPrevious != 0
					&& ppc.Position > ppc.PositionPrevious);
				ppc.PositionUp = (ppc.Position < ppc.PositionPrevious);
				ppc.PositionPrevious = ppc.Position;

				ppc.ChipsUp = (ppc.Chips > ppc.ChipsPrevious);
				ppc.ChipsDown = (ppc.Chips < ppc.ChipsPrevious);
				ppc.ChipsPrevious = ppc.Chips;
			}

			OnDataChange?.Invoke(this, TournamentChange.Chips);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		IEnumerator<PositionPlayerChips> IEnumerable<PositionPlayerChips>.GetEnumerator()
		{
			return _Data.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _Data.Values.GetEnumerator();
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		protected virtual void OnCollectionChanged(NotifyCollectionChangedAction action)
		{
			// Every notification is sent as Reset whatever action is passed in, so listeners
			// re-read the whole list.
			action = NotifyCollectionChangedAction.Reset;
			if (CollectionChanged != null)
			{
				// Handlers whose target is a WPF DispatcherObject belong to that object's thread;
				// the first such dispatcher found decides where the event is raised.
				var dispatcherHandlers = from NotifyCollectionChangedEventHandler nh in CollectionChanged.GetInvocationList() let dpo = nh.Target as DispatcherObject where dpo != null select new { nh, dpo, dispatcher = dpo.Dispatcher };
				var dispatcher = dispatcherHandlers.Select(a => a.dispatcher).FirstOrDefault();
				// Off that thread, the call is re-run synchronously on it at data-binding priority
				// and this call returns, so the handlers run on the dispatcher thread.
				if (dispatcher != null && !dispatcher.CheckAccess())
				{
					dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate { OnCollectionChanged(action); }));
					return;
				}
				foreach (NotifyCollectionChangedEventHandler nh in CollectionChanged.GetInvocationList())
					nh.Invoke(this, new NotifyCollectionChangedEventArgs(action));
			}
		}

		/// <summary>
		/// Returns 0 for a player not in the standings, the same value used for a player with no
		/// table.
		/// </summary>
		public int GetIdTableOf(int idMember)
		{
			PositionPlayerChips ppc;
			if (_Data.TryGetValue(idMember, out ppc))
			{
				return ppc.IdTable;
			}
			else return 0;
		}

		/// <summary>
		/// A listed player is still playing while they have no ending position; unknown players
		/// count as not playing.
		/// </summary>
		public bool IsPlayerPlaying(int idMember)
		{
			PositionPlayerChips ppc;
			if (_Data.TryGetValue(idMember, out ppc))
			{
				return ppc.EndingPosition == 0;
			}
			else return false;
		}

	}

	/// <summary>
	/// Holds the players shown for one table, together with the instance number passed in by its
	/// creator.
	/// </summary>
	public class MTTTableSummary
	{
		public MTTTableSummary(int idTable, int instance)
		{
			IdTable = idTable;
			Instance = instance;
		}

		public int IdTable { get; set; }
		public int Instance { get; set; }

		public MTObservableCollection<PositionPlayerChips> Players = new MTObservableCollection<PositionPlayerChips>();

		/// <summary>
		/// Returns the chips of the given player at this table, or 0 when they are not in Players.
		/// </summary>
		public long NbChips(int idMember)
		{
			PositionPlayerChips p = Players.FirstOrDefault(c => c.IdPlayer == idMember);
			if (p == null) return 0;
			return p.Chips;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Chip range and player count for one table, as built by GetTablesChips; Instance returns the
	/// table id.
	/// </summary>
	public class TableChips
	{
		public int Instance
		{
			get { return IdTable; }
		}

		public long LowestChips { get; set; }
		public long HighestChips { get; set; }
		public int NbPlayers { get; set; }
		public int IdTable { get; set; }
	}
}
