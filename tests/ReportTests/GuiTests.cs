using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ACE.ReportGui;
using ACE.ReportGui.GuiControls;
using Xunit;

namespace ACE.Tests
{
    /// <summary>
    /// The GUI's checks that need no WPF: the day numbers of a monthly schedule, the e-mail
    /// recipients of a job and the in-place sort of a bound collection.
    /// </summary>
    public class GuiTests
    {
        [Fact]
        public void NumberedDaysReadsListsAndRanges()
        {
            NumberedDays days = new NumberedDays("5-7, 1,6,31");
            Assert.Equal(new List<int> { 1, 5, 6, 7, 31 }, days.DayList());
            Assert.Equal("5-7,1,6,31", days.ToString());
        }

        [Theory]
        [InlineData("7-3")]
        [InlineData("1,32")]
        [InlineData("1,2x")]
        [InlineData("")]
        public void NumberedDaysRefusesBadText(string text)
        {
            Assert.ThrowsAny<Exception>(() => new NumberedDays(text));
        }

        [Fact]
        public void SortOrdersACollectionWithEqualItems()
        {
            ObservableCollection<int> items = new ObservableCollection<int> { 3, 1, 2, 1 };
            items.Sort();
            Assert.Equal(new[] { 1, 1, 2, 3 }, items);
        }

        [Fact]
        public void EmailRecipientsAcceptsAListAndRefusesBadOnes()
        {
            Assert.True(EmailRecipients.IsValidEmailAddressList("anna@example.com; bo.berg@mail.example.se"));
            Assert.False(EmailRecipients.IsValidEmailAddressList("anna@example.com;"));
            Assert.False(EmailRecipients.IsValidEmailAddressList("anna at example.com"));
        }
    }
}
