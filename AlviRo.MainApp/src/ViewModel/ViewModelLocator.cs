/*
 * Hands out one shared main page view model and one shared list item view model. Both are created
 * lazily in static fields, so every locator instance and every static caller sees the same
 * objects. The Clear methods run Cleanup and drop the instance, so the next read builds a fresh
 * one, and Cleanup clears both.
 */
using AlviRo.MainApp.ViewModel.MainPage;

namespace AlviRo.MainApp.ViewModel {
	public class ViewModelLocator {
		/**********************MainPageViewModel相关*********************/

		private static MainPageViewModel _mainPage;

		public ViewModelLocator()
		{
			
		}

		public static MainPageViewModel MainPageStatic {
			get {
				if(_mainPage == null)
					ViewModelLocator.CreateMainPage();
	
				return _mainPage;
			}
		}

		public MainPageViewModel MainPage {
			get {
				return ViewModelLocator.MainPageStatic;
			}
		}

		public static void ClearMainPage () {
			if (_mainPage != null) {
				_mainPage.Cleanup();
				_mainPage = null;
			}
		}

		public static void CreateMainPage () {
			if (_mainPage == null)
				_mainPage = new MainPageViewModel();
		}


		/**********************MainPageItemViewModel相关*********************/
		private static MainPageDataItemViewModel _mainPageItem;

		public static MainPageDataItemViewModel MainPageItemStatic {
			get {
				if (_mainPageItem == null)
					CreateMainPageItem();

				return _mainPageItem;
			}
		}

		public MainPageDataItemViewModel MainPageItem {
			get {
				return ViewModelLocator.MainPageItemStatic;
			}
		}

		public static void ClearMainPageItem () {
			if (_mainPageItem != null) {
				_mainPageItem.Cleanup();
				_mainPageItem = null;
			}
		}

		/// <summary>
		/// The item built here comes from the parameterless constructor, so it has no title, filter
		/// or sort set.
		/// </summary>
		public static void CreateMainPageItem () {
			if (_mainPageItem == null)
				_mainPageItem = new MainPageDataItemViewModel();
		}


		public static void Cleanup ()
		{
			ClearMainPageItem();
			ClearMainPage();
		}
	}
}
