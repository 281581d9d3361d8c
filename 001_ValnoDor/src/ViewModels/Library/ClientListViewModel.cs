/*
 * Groups clients by the first letter of their last name and filters them by a search phrase. Each
 * change to SearchPhrase cancels any pending search and schedules a new one after 400 ms. That
 * search builds a keyword predicate and regroups. GroupClients rebuilds GroupedClients in place
 * from the full or filtered list, choosing archive or normal row models by the flag given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ValnoDor.Models.Entities;
using ValnoDor.ViewModels.Library.Controls;

namespace ValnoDor.ViewModels.Library
{
    public class ClientListViewModel : CoreViewModel
    {
        public BindableCollection<ClientRowCategoryViewModel> GroupedClients { get; set; } = new BindableCollection<ClientRowCategoryViewModel>();
        private List<User> _clients;
        private readonly bool _isArchive;
        private CancellationTokenSource _cancellationTokenSorce = new CancellationTokenSource();
        /// <summary>
        /// Null means no filter; Search sets it and GroupClients reads it.
        /// </summary>
        private Func<User, bool> _predicate;

        private string _searchPhrase;

        public string SearchPhrase
        {
            get => _searchPhrase;
            set
            {
                _searchPhrase = value;

                // Cancelling the previous token stops a search still waiting in its delay, so only
                // the last change made within 400 ms runs.
                _cancellationTokenSorce.Cancel();
                _cancellationTokenSorce = new CancellationTokenSource();
                var token = _cancellationTokenSorce.Token;
                // The delayed search and the regrouping run on a thread-pool thread rather than
                // the calling thread.
                Task.Run(async () =>
                {
                    await Task.Delay(400, token);
                    // Checked again after the delay in case cancellation arrived just as the delay
                    // finished.
                    if (!token.IsCancellationRequested)
                        Search();
                });
            }
        }

        public ClientListViewModel(List<User> clients, bool isArchive = false) : base(false)
        {
            _clients   = clients;
            _isArchive = isArchive;
            GroupClients();
        }

        private void Search()
        {
            if (string.IsNullOrWhiteSpace(_searchPhrase))
            {
                _predicate = null;
            }
            else
            {
                // Splits on runs of non-word characters, so "smith, 555" gives "smith" and "555".
                // Empty pieces left by leading or trailing separators are dropped.
                var keywords = System.Text.RegularExpressions.Regex.Split(_searchPhrase, @"\W+")
                    .Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                
                // A client matches when any keyword is found. Login, first name, last name and
                // address are matched case-insensitively, the phone exactly as typed, and a null
                // phone or address never matches.
                _predicate = user => keywords.Any(word =>
                {
                    return user.Login.ToLower().Contains(word.ToLower()) ||
                           user.FirstName.ToLower().Contains(word.ToLower()) ||
                           user.LastName.ToLower().Contains(word.ToLower()) ||
                           user.Phone?.Contains(word) == true ||
                           user.Address?.ToLower().Contains(word.ToLower()) == true;
                });
            }

            GroupClients();
        }

        private void GroupClients()
        {
            GroupedClients.Clear();

            // Groups are keyed by the upper-cased first letter of the last name and ordered by
            // that letter, with clients inside ordered by last name; for example, "de Vries" and
            // "Dunn" both fall under 'D'.
            foreach (var client in (_predicate == null ? _clients.GroupBy(x => x.LastName.ToUpperInvariant().First()) : _clients.Where(_predicate).GroupBy(x => x.LastName.ToUpperInvariant().First())).OrderBy(x => x.Key))
                GroupedClients.Add(new ClientRowCategoryViewModel(client.Key)
                {
                    ClientList = new BindableCollection<SingleClientRowViewModel>(client.OrderBy(x => x.LastName).Select(x =>
                    {
                        // Archive lists get SingleArchiveClientRowViewModel with the same four
                        // fields filled in.
                        if (!_isArchive) return new SingleClientRowViewModel()
                        {
                            ClientId = x.Id,
                            Email = x.Login,
                            FullName = x.FullName,
                            Avatar = null
                        };
                        
                        return new SingleArchiveClientRowViewModel()
                        {
                            ClientId = x.Id,
                            Email = x.Login,
                            FullName = x.FullName,
                            Avatar = null
                        };
                    }))
                });
        }
    }
}
