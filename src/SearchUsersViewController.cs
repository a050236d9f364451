/*
 * Finds another player from whatever was typed and opens the opponent screen for the match this
 * view came from. Search tries username, then email, then phone. Each NotFound starts the next
 * lookup, while Found, Failed or TimedOut go straight to a shared completion that hides the loader
 * and shows the result. All lookups write into the same _user, created fresh per search, so an
 * email or phone hit still carries the username set by the first step.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Search users view controller.
/// </summary>
public class SearchUsersViewController : ViewController
{
	/// <summary>
	/// The match that this view was presented from.
	/// </summary>
	[HideInInspector] public MultiplayerMatch match;

	public TextInput SearchInput;
	public Button SearchButton;

	/// <summary>
	/// Replaced on every search; the lookups fill it and the delayed completion reads it, so it
	/// must not be swapped while a search is in flight.
	/// </summary>
	private User _user;

	#region Lifecycle
	public void Start()
	{
		SearchButton.OnTap += Search;
	}

	public override void ViewDidDisappear()
	{
		base.ViewDidDisappear();
	}
	#endregion

	#region UI Button Handlers
	public void Search(Button button)
	{
		if (string.IsNullOrEmpty(SearchInput.Text))
		{
			Alert.OnPress alertDelegate 
			= delegate(int index) {
			};
			
			Alert.Instance.Show(
				"Field Blank",
				"Please enter a username, email or phone number",
				"OK",
				alertDelegate
			);
			
			// Returning here skips the trim and the loader, so nothing needs hiding.
			return;
		}
		
		SearchInput.Text = SearchInput.Text.Trim();
		_user = new User();
		
		Action<SearchState> completion = searchState =>
		{
			if (searchState == SearchState.TimedOut)
			{
				Successometer.Instance.TimeoutAndHide();
			}
			else if (searchState == SearchState.Failed)
			{
				Successometer.Instance.FailAndHide();
			}
			else // Found OR NotFound
			{
				Successometer.Instance.Hide();
				// The result alert or push waits 0.4 seconds after the loader is hidden.
				DelayedLambda(0.4f, () => 
				{
					if (searchState == SearchState.Found)
					{
						// User's == compares uuids, so the fetched user, a separate instance,
						// matches the local user when it is the same player.
						if (_user == LocalUser.Instance)
						{
                            Alert.OnPress alertDelegate 
                            = delegate(int index) {
                            };
                            
                            Alert.Instance.Show(
								"Wut?",
								"That's you...",
								"OK",
								alertDelegate
							);
						}
						else
						{
							// The push callback configures the new controller; match must already
							// be set by the presenting view, because this writes its opponent
							// before handing it over.
							Push(RootView.Instance.AppNavController.OpponentViewController, vc =>
							{
								OpponentViewController opponentVC = vc as OpponentViewController;
							
								if (opponentVC != null)
								{
									match.opponentParticipant = new Participant(_user);
									opponentVC.Match = match;
								}
							});
						}
					}
					else // Not Found
					{
                        Alert.OnPress alertDelegate 
                        = delegate(int index) {
                        };
                        
                        Alert.Instance.Show(
							"Not Found",
							"We couldn't find that player",
							"OK",
							alertDelegate
						);
					}
				});
			}
		};


		Successometer.Instance.Show("Searching...");
		
		// search for user
		SearchByUsername(usernameSearchState =>
		{
			if (usernameSearchState == SearchState.Found)
			{
				completion(usernameSearchState);
			}
			
			else if (usernameSearchState == SearchState.NotFound)
			{
				SearchByEmail(emailSearchState => 
				{
                    if (emailSearchState == SearchState.Found)
					{
						completion(emailSearchState);
					}
					
					else if (emailSearchState == SearchState.NotFound)
					{
						SearchByPhone(phoneSearchState => 
						{
							completion(phoneSearchState);
						});
					}
					
					else
					{
						completion(emailSearchState);
					}
				});
			}
			
			else // Failed OR TimedOut
			{
				completion(usernameSearchState);
			}
		});

        return;            
	}
	#endregion
		
	#region Helpers
	/// <summary>
	/// Found and NotFound come from successful requests; Failed and TimedOut come from the request
	/// itself.
	/// </summary>
	private enum SearchState
	{
		Found,
		NotFound,
		Failed,
		TimedOut
	}
	
	/// <summary>
	/// Only a username hit calls AddOrUpdateUser; hits by email or phone leave that step out.
	/// </summary>
	private void SearchByUsername(Action<SearchState> completion)
	{
		// set up user for fetch
		_user.username = SearchInput.Text;
		
		_user.FetchByUsername(response =>
		{
			if (response.IsSuccess)
			{
				// A successful response without a UUID means the server answered but no player
				// matched.
				if (_user.HasUUID)
				{
					User.AddOrUpdateUser(_user);
					
					completion(SearchState.Found);
				}
				else // not found
				{
					completion(SearchState.NotFound);
				}
			}
			
			else if (response.IsTimeout)
			{
				completion(SearchState.TimedOut);
			}

			else // response.IsFail
			{
				completion(SearchState.Failed);
			}
		});	
	}
	
	private void SearchByEmail(Action<SearchState> completion)
	{
		// Text that is not an email skips the request and reports NotFound so the chain moves on
		// to phone.
		if (IsValidEmail(SearchInput.Text))
		{			
			_user.email = SearchInput.Text;
		
			_user.FetchByEmail(response =>
			{
				if (response.IsSuccess)
				{
                    if (_user.HasUUID)
					{    
						completion(SearchState.Found);
					}
					else // not found
					{
						completion(SearchState.NotFound);
					}
				}
				
				else if (response.IsTimeout)
				{
					completion(SearchState.TimedOut);
				}
				
				else // response.IsFail
				{
					completion(SearchState.Failed);
				}
			});
		}
		else
		{
			completion(SearchState.NotFound);
		}
	}
	
	private void SearchByPhone(Action<SearchState> completion)
	{
		// Non-digits are stripped: "(555) 123-4567" becomes "5551234567", 10 digits, which is
		// searched, while "12345" has 5 digits and is reported NotFound without a request.
		string cleanedPhone
		= Regex.Replace(SearchInput.Text, "[^0-9]", string.Empty);

		// Accepts 7 to 14 digits inclusive.
		if (cleanedPhone != string.Empty
		&&  cleanedPhone.Length > 6
		&&  cleanedPhone.Length < 15)
		{
			_user.phone = cleanedPhone;
			
			_user.FetchByPhone(response =>
			{
				if (response.IsSuccess)
				{
					if (_user.HasUUID)
					{
						completion(SearchState.Found);
					}
					else // not found
					{
						completion(SearchState.NotFound);
					}
				}
				
				else if (response.IsTimeout)
				{
					completion(SearchState.TimedOut);
				}
				
				else // response.IsFail
				{
					completion(SearchState.Failed);
				}
			});
		}
		else
		{
			completion(SearchState.NotFound);
		}
	}
	
	private bool IsValidEmail(string s)
	{
		Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
		System.Text.RegularExpressions.Match match = regex.Match(s);
        
		return match.Success;
	}
	#endregion
}
