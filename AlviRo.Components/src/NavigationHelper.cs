/*
 * Routes navigation through the stored NavigationService or, when that is null, through the stored
 * RootFrame. Navigation calls do nothing when neither is set. GoBack checks the two in the
 * opposite order.
 */
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Linq;
using System;
using System.Collections.Generic;
namespace AlviRo.Components
{
    public  class NavigationHelper
    {
        public static NavigationService NavigationService = null;
        public static TransitionFrame RootFrame = null;
        public static void Navigation(Uri url)
        {
          
            if (NavigationService != null)
            {
                NavigationService.Navigate(url);
            }
            else if (RootFrame != null)
            {
                RootFrame.Navigate(url);
            }

        }

        public static void Navigate(Uri url)
        {
            if (NavigationService != null)
            {
                NavigationService.Navigate(url);
            }
            else if (RootFrame != null)
            {
                RootFrame.Navigate(url);
            }
        }

        /// <summary>
        /// Only NavigationService is cleared, so later calls fall back to RootFrame.
        /// </summary>
        public static void Clear()
        {
            NavigationService = null;
        }

        /// <summary>
        /// Unlike the navigate calls, this prefers RootFrame over NavigationService.
        /// </summary>
        public static void GoBack()
        {
            if (RootFrame != null)
            {
                RootFrame.GoBack();
            }
            else if (NavigationService != null)
            {
                NavigationService.GoBack();
            }
          
        }


        /// <summary>
        /// Removes the newest back-stack entries until keepDepth remain. With 5 entries and
        /// keepDepth 2, three are removed; with keepDepth at or above the depth, none are.
        /// </summary>
        public static void RemoveUntil(int keepDepth)
        {
            IEnumerable<JournalEntry> journalEntries=null;
            if (NavigationService != null)
            {
                journalEntries = NavigationService.BackStack;
            }
            else
            {
                journalEntries = RootFrame.BackStack;
            }
            
            if (journalEntries == null) return;

            int backStackDepth = journalEntries.Count();

            for (int i = 0; i < backStackDepth - keepDepth; i++)
            {
                if (NavigationService!=null)
                {
                    NavigationService.RemoveBackEntry();
                }
                else if (RootFrame != null)
                {
                    RootFrame.RemoveBackEntry();
                }
              
            }
        }
    }
}
