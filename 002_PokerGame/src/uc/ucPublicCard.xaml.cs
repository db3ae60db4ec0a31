/*
 * Drives the board area of a table, which has one row of five community-card slots and two more
 * five-slot rows for the two series of a run-it-twice deal. SetCards fills all three rows in one
 * pass and aligns each series row after the community cards already shown. SetWinningCards then
 * highlights the winning cards on the community row and on the chosen series row. It passes the
 * other series row its own displayed cards, read back from the slots, through
 * SetNotInvolvingCards.
 */
using PokerGameServer;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PokerGame.uc
{
    /// <summary>
    /// Interaction logic for ucPublicCard.xaml
    /// </summary>
    public partial class ucPublicCard : UserControl
    {
        #region Members

        /// <summary>
        /// Each list holds the five slot controls of one row in left-to-right order, and a list
        /// index is the slot position.
        /// </summary>
        List<ucCard> lstCardCommunity;
        List<ucCard> lstCardR2T1;
        List<ucCard> lstCardR2T2;

        #endregion

        #region Constructor
        public ucPublicCard()
        {
            InitializeComponent();
            //public cards
            lstCardCommunity = new List<ucCard>() { cardFlop1, cardFlop2, cardFlop3, cardFlop4, cardFlop5 };

            //run it twice1
            lstCardR2T1 = new List<ucCard>() { cardFlop1run2t1, cardFlop2run2t1, cardFlop3run2t1, cardFlop4run2t1, cardFlop5run2t1 };
            //run it twice2
            lstCardR2T2= new List<ucCard>() { cardFlop1run2t2, cardFlop2run2t2, cardFlop3run2t2, cardFlop4run2t2, cardFlop5run2t2 };
        }

        public void SetCards(List<Card> communityCards, List<Card> run2TimeSeries1 = null, List<Card> run2TimeSeries2 = null)
        {
            //In most cases, there are 5 cards, but please follow this logic in case of 0 card or 3 cards
            //Like this, if there are 3 cards, series 2 will be placed correctly
            int noffset = communityCards == null? 0:communityCards.Count;
            // The community row starts at slot 0, and both series rows are shifted by the
            // community count. With 3 community cards, noffset is 3, so each series fills only
            // slots 3 and 4. With null or empty community cards, the series start at slot 0.
            SetCardsToSeries(lstCardCommunity, communityCards, 0);
            SetCardsToSeries(lstCardR2T1, run2TimeSeries1, noffset);
            SetCardsToSeries(lstCardR2T2, run2TimeSeries2, noffset);
        }
        /// <summary>
        /// Writes a card to every slot in the holder, passing null to slots with no card, so cards
        /// left from an earlier deal are cleared.
        /// </summary>
        private void SetCardsToSeries(List<ucCard> lstCardsHolder, List<Card> cards, int offset)
        {
            for (int i = 0; i < lstCardsHolder.Count; i++)
            {
                Card card = null;
                // n maps the slot to an index in cards. For example, with offset 3, slot 4 gives n
                // = 1 and shows cards[1], while slots 0 to 2 give a negative n and get null. A
                // null or short list also leaves the remaining slots null.
                int n = i - offset;
                if (n >= 0 && cards != null && cards.Count > n)
                {
                    card = cards[n];
                }
                lstCardsHolder[i].SetCard(card);
            }
        }

        /// <summary>
        /// The community row is marked in every case. If series matches neither value, only the
        /// community row is touched.
        /// </summary>
        public void SetWinningCards(List<Card> winningCards, CardsSeries series)
        {
            foreach (ucCard card in lstCardCommunity)
                card.SetWinningCards(winningCards);
            
            if (series == CardsSeries.Serie1)
            {
                foreach (ucCard card in lstCardR2T1)
                    card.SetWinningCards(winningCards);
                // The losing series gets the cards currently displayed in its own slots, collected
                // by GetCardSeries, so it relies on SetCards having been called first.
                var series2 = GetCardSeries(this.lstCardR2T2);
                foreach (ucCard card in this.lstCardR2T2)
                    card.SetNotInvolvingCards(series2);
            }
            if (series == CardsSeries.Serie2)
            {
                foreach (ucCard card in lstCardR2T2)
                    card.SetWinningCards(winningCards);
                var series1 = GetCardSeries(this.lstCardR2T1);
                foreach (ucCard card in this.lstCardR2T1)
                    card.SetNotInvolvingCards(series1);
            }
        }
        /// <summary>
        /// Reads back the cards shown in a row, skipping empty slots, so the result can be shorter
        /// than five.
        /// </summary>
        private List<Card> GetCardSeries(List<ucCard> ucCardSeries)
        {
            List<Card> cardlist= new List<Card>();
            foreach (ucCard card in ucCardSeries)
            {
                if (card.CurrentCard != null)
                {
                    cardlist.Add(card.CurrentCard);
                }
            }
            return cardlist;
        }
        #endregion

    }
}
