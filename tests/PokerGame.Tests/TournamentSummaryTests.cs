/*
 * Tests TournamentSummary's own rules without a server. CanRegister is checked against status, the
 * registered flag and the late-registration end, with CalculateTimers run first. CanUnRegister is
 * checked against status, the registered flag and OptionCannotUnregister. CopyDataFrom is checked
 * to copy the values and to raise PropertyChanged only for the properties that differ.
 */
using System;
using System.Collections.Generic;
using PokerGameServer;
using Xunit;

namespace PokerGame.Tests
{
    public class TournamentSummaryTests
    {
        #region Registration

        /// <summary>
        /// Registration is allowed while open to a player not yet registered, and during late
        /// registration only while RegistrationEndIn is positive (60 allows, -60 refuses); it is
        /// never allowed once registration is closed.
        /// </summary>
        [Theory]
        [InlineData(TournamentStatus2.RegistrationOpen, false, 0, true)]
        [InlineData(TournamentStatus2.RegistrationOpen, true, 0, false)]
        [InlineData(TournamentStatus2.RunningWithLateRegistration, false, 60, true)]
        [InlineData(TournamentStatus2.RunningWithLateRegistration, false, -60, false)]
        [InlineData(TournamentStatus2.RunningRegistrationClosed, false, 0, false)]
        public void CanRegisterFollowsStatusRegistrationAndLateRegistrationEnd(
            TournamentStatus2 status, bool registered, int registrationEndIn, bool expected)
        {
            TournamentSummary summary = new TournamentSummary
            {
                Status2 = status, ImRegistered = registered, RegistrationEndIn = registrationEndIn
            };
            // Runs before CanRegister because the two late-registration rows differ only in
            // RegistrationEndIn.
            summary.CalculateTimers();
            Assert.Equal(expected, summary.CanRegister());
        }

        /// <summary>
        /// Unregistering needs RegistrationOpen, a registration and OptionCannotUnregister false;
        /// once the tournament is running, even a registered player can't.
        /// </summary>
        [Theory]
        [InlineData(TournamentStatus2.RegistrationOpen, true, false, true)]
        [InlineData(TournamentStatus2.RegistrationOpen, false, false, false)]
        [InlineData(TournamentStatus2.RegistrationOpen, true, true, false)]
        [InlineData(TournamentStatus2.RunningWithLateRegistration, true, false, false)]
        public void CanUnRegisterOnlyBeforeTheStartAndWhenAllowed(
            TournamentStatus2 status, bool registered, bool cannotUnregister, bool expected)
        {
            TournamentSummary summary = new TournamentSummary
            {
                Status2 = status, ImRegistered = registered, OptionCannotUnregister = cannotUnregister
            };
            Assert.Equal(expected, summary.CanUnRegister());
        }

        #endregion

        #region Update

        [Fact]
        public void CopyDataFromTakesTheValuesAndNotifiesOnlyChanges()
        {
            // The copy below keeps Id and Name but moves the count from 4 to 5 and adds a start
            // date.
            TournamentSummary summary = new TournamentSummary { Id = 3, Name = "Daily", NbPlayerRegistered = 4 };
            List<string> changed = new List<string>();
            summary.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            DateTime start = new DateTime(2026, 3, 1, 20, 0, 0, DateTimeKind.Utc);

            summary.CopyDataFrom(new TournamentSummary
            {
                Id = 3, Name = "Daily", NbPlayerRegistered = 5, DateStarting = start
            });

            // The count changed, so it is notified; Name is the same in both, so it is not.
            Assert.Contains(nameof(TournamentSummary.NbPlayerRegistered), changed);
            Assert.DoesNotContain(nameof(TournamentSummary.Name), changed);
            Assert.Equal(5, summary.NbPlayerRegistered);
            Assert.Equal(start, summary.DateStarting);
        }

        #endregion
    }
}
