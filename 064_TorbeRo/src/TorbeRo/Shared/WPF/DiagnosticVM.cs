using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using CYRORIO.Agent.Common.Models;

namespace TorbeRo.Shared.WPF
{
    /// <summary>The diagnostic dialog's input: where the logs go (support and/or the user's e-mails), ticket and description.</summary>
    [Obfuscation]
    public class DiagnosticVM : INotifyPropertyChanged
    {
        private string m_userEmail, m_userEmailLabel, m_ticket, m_problemDescription;
        private bool m_ticketIsEnabled, m_userEmailIsEnabled;

        public bool IsDescriptionRequired { get; set; }
        public string UserEmail { get => m_userEmail; set => Set(ref m_userEmail, value); }
        public string UserEmailLabel { get => m_userEmailLabel; set => Set(ref m_userEmailLabel, value); }
        public string Ticket { get => m_ticket; set => Set(ref m_ticket, value); }
        public string ProblemDescription { get => m_problemDescription; set => Set(ref m_problemDescription, value); }

        /// <summary>Send to support.</summary>
        public bool TicketIsEnabled { get => m_ticketIsEnabled; set { Set(ref m_ticketIsEnabled, value); OnPropertyChanged(nameof(OkButtonEnabled)); } }

        /// <summary>Send to the e-mails in <see cref="UserEmail"/>.</summary>
        public bool UserEmailIsEnabled { get => m_userEmailIsEnabled; set { Set(ref m_userEmailIsEnabled, value); OnPropertyChanged(nameof(OkButtonEnabled)); } }

        public bool OkButtonEnabled => TicketIsEnabled || UserEmailIsEnabled;

        /// <summary>The ticket, if any, leads the text; the recipients travel with it.</summary>
        public FeedbackConfig GetFeedbackConfig() => new FeedbackConfig
        {
            Email = UserEmail,
            SendToEmail = UserEmailIsEnabled,
            SendToSupport = TicketIsEnabled,
            Text = string.IsNullOrWhiteSpace(Ticket) ? ProblemDescription : $"Ticket: {Ticket}{Environment.NewLine}{ProblemDescription}",
            AppendRecipients = true,
        };

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
