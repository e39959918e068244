/*
 * Keeps a newest-first list of up to twelve recently opened content items and a section list
 * copied from LearnStorage when Init runs. HasRecentlyOpened is computed, so it is re-announced
 * both when the collection is replaced and after each insertion.
 */
using Xamarin.Forms;
using LearnAzure204.Models;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using System.Collections.Generic;
using MethodBoundaryAspect.Fody.Attributes;
using System.Runtime.CompilerServices;

namespace LearnAzure204.Views
{
	public class TestsMainTabViewModel : ViewModels.ViewModelBase
	{
		private ObservableCollection<ContentBase> recentlyOpened = new ObservableCollection<ContentBase>();
		public ObservableCollection<ContentBase> RecentlyOpened
		{
			get => recentlyOpened;
			set
			{
				if (Equals(recentlyOpened, value))
					return;
				recentlyOpened = value;
				OnPropertyChanged(nameof(HasRecentlyOpened));
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The count is read on every access, so bindings refresh only when this property is
		/// explicitly notified.
		/// </summary>
		public bool HasRecentlyOpened => RecentlyOpened.Count > 0;

		private List<Section> sections = new List<Section>(7);
		public List<Section> Sections
		{
			get => sections;
			set
			{
				if (Equals(sections, value))
					return;
				sections = value;
				OnPropertyChanged();
			}
		}

        public bool IsFreeUser => StorageUsers.IsLockedMembership;

        [HandleExceptions]
        public void Init()
		{
			LoadSections();
		}

		public void AddRecentlyOpened(ContentBase content)
		{
			if (content is null)
				return;

			// Duplicates are matched by Title alone, so an item whose Title is already listed is
			// ignored and the existing entry keeps its position.
			if (RecentlyOpened.Any(c => c.Title == content.Title))
				return;

			RecentlyOpened.Insert(0, content);

			// Example: with 12 items, inserting one makes 13, and the loop drops the oldest, last
			// entry.
			while (RecentlyOpened.Count > 12)
			{
				RecentlyOpened.Remove(RecentlyOpened.Last());
			}
			OnPropertyChanged(nameof(HasRecentlyOpened));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		void LoadSections()
			=> Sections = LearnStorage.Sections;
	}
}
