/*
 * Transaction status codes; NotDefined is 0, the value of an unset status.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PokerGameServer.IO;

namespace PokerGameServer.Models
{
	public enum TransactionsHistoryStatus
	{
		NotDefined = 0,
		Confirmed = 1,
		Pending = 2,
		Canceled = 3,
	}
}
