/*
 * Lists every account returned by UserLogic as a bindable LocalAccountModel, marks the signed-in
 * account's row as not enabled with a status text, and lets the user delete the accounts ticked
 * for deletion. Each model's ToDeleteChanged event re-raises CanDeleteSelectedAccounts, so the
 * delete command follows the ticks. After loading, IsChanged is cleared and CanSaveCore reports
 * it.
 */
using ValnoDor.ApplicationLogic.Mapping;
using ValnoDor.Models.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Settings
{
    public class LocalAccountsSettingsViewModel : SettingsBaseViewModel
    {
        public LocalAccountsSettingsViewModel()
        {
            var accounts = UserLogic.GetAllAccounts();

            LocalAccounts = new BindableCollection<LocalAccountModel>();

            foreach (var account in accounts)
            {
                var model = account.Map<User, LocalAccountModel>();

                if (model.Id == User.Current.Id)
                {
                    model.IsEnabled = false;
                    model.Status = "Currently logged in (" + (IsConnected ? "online" : "offline") + ")";
                }

                model.ToDeleteChanged += (_, _1) =>
                {
                    NotifyOfPropertyChange("CanDeleteSelectedAccounts");
                };

                LocalAccounts.Add(model);
            }

            IsChanged = false;
            CanSaveCore = () => IsChanged;
        }

        public bool CanDeleteSelectedAccounts
        {
            get
            {
                return LocalAccounts.Any(acc => acc.ToDelete);
            }
        }

        public void DeleteSelectedAccounts()
        {
            if (MessageBox.Show("Are you sure you want to delete this account locally and all its content? This action is irreversible",
                    "Confirm action", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
            {
                WaitFor(() =>
                {
                    // ToList takes a snapshot of the ticked accounts, so removing rows from
                    // LocalAccounts does not change the sequence being enumerated. Each profile is
                    // deleted through UserLogic before its row is removed.
                    foreach (var account in LocalAccounts.Where(acc => acc.ToDelete).ToList())
                    {
                        UserLogic.DeleteProfile(account.Id, false);
                        LocalAccounts.Remove(account);
                    }
                }, "Deleting selected account with all it's content");
            }

            // This runs whatever the answer was, so the command state is read again after removals
            // and also after a declined prompt.
            NotifyOfPropertyChange("CanDeleteSelectedAccounts");
        }

        public BindableCollection<LocalAccountModel> LocalAccounts { get; set; }
    }
}
