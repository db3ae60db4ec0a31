/*
 * Asks the server for the Indian rupee transaction history and receives the reply through the CPGE
 * custom message event.
 */
using System;
using System.Collections.Generic;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerGame
{
	public static class TransactionHistoryHelper
	{
		/// <summary>
		/// Registers the reply handler once, then asks for the rupee transaction history.
		/// </summary>
		public static void TestCode()
		{
			// Removing the handler before adding it keeps it from being attached twice when this
			// is called again.
			CPGE.Current.OnCustomMessage -= Current_OnCustomMessage;
			CPGE.Current.OnCustomMessage += Current_OnCustomMessage;
			CPGE.Current.Send(new ClientMsg
			{
				Type = ClientMsgType.RequestTransactionHistory,
				Currency = Currency.IndianRupee
			});
		}

		/// <summary>
		/// Only the TransactionsHistory type is handled, and its payload is cast to a list of
		/// TransactionsHistory.
		/// </summary>
		private static void Current_OnCustomMessage(CPGE sender, CustomMessageType type, Object msg)
		{
			switch (type)
			{
				case CustomMessageType.TransactionsHistory:
					var list = msg as List<TransactionsHistory>;
					foreach (TransactionsHistory item in list)
					{
					}
					break;
			}
		}
	}
}
