/*
 * Bundles a DTSF input's settings with grid data and a fixed set of eight caller-supplied
 * commands, so that one object carries everything a bound view needs. The constructor copies the
 * identity and display settings from an existing DTSFInput, stores each command unchanged, and
 * wraps the caller's row and column collections as read-only live views. The selection and
 * image-path collections start empty. No logic runs here; the work happens inside the injected
 * commands and whatever code fills the collections.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature.DTSF;
using Applications.Core;

namespace BMSServices.Services.Features.DTSF
{
	/// <summary>
	/// Inherits from DTSFInput so it can stand wherever a plain input is expected, while carrying
	/// extra grid and command members.
	/// </summary>
	public class BP97Histogram : DTSFInput
	{
		private ReadOnlyObservableCollection<GridItem> _rows;

		private ReadOnlyObservableCollection<DTSFGridColumnInfo> _columns;

		/// <summary>
		/// Only this collection has a public setter, so a binding can swap in a new selection
		/// collection after construction.
		/// </summary>
		private ObservableCollection<object> _selectedRows;

		/// <summary>
		/// Created empty in the constructor and never filled by this class; callers holding the
		/// getter must add paths to it.
		/// </summary>
		private ObservableCollection<string> _graphImagePaths;

		private IRelayCommand<object> _usageReadCommand;

		private IRelayCommand<object> _usageWriteCommand;

		private IRelayCommand<object> _usageLoadCommand;

		private IRelayCommand<object> _usageSaveCommand;

		private IRelayCommand<object> _contactorReadCommand;

		private IRelayCommand<object> _contactorSaveCommand;

		private IRelayCommand<object> _contactorResetCommand;

		private IRelayCommand<object> _loadGraphsCommand;

		/// <summary>
		/// Exposes the caller's row collection without letting consumers add or remove items
		/// through this property.
		/// </summary>
		public ReadOnlyObservableCollection<GridItem> Rows
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _rows;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_rows = value;
			}
		}

		public ReadOnlyObservableCollection<DTSFGridColumnInfo> Columns
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _columns;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_columns = value;
			}
		}

		public ObservableCollection<object> SelectedRows
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _selectedRows;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Unlike the other setters, which write their fields directly, this goes through
				// the base SetPropertyValue with notification enabled, so replacing the collection
				// can raise a change event.
				SetPropertyValue<ObservableCollection<object>>(ref _selectedRows, value, notifyOnPropertyChange: true, "jaF3pdf1Vb");
			}
		}

		public ObservableCollection<string> GraphImagePaths
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _graphImagePaths;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_graphImagePaths = value;
			}
		}

		public IRelayCommand<object> UsageReadCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _usageReadCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_usageReadCommand = value;
			}
		}

		public IRelayCommand<object> UsageWriteCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _usageWriteCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_usageWriteCommand = value;
			}
		}

		public IRelayCommand<object> UsageLoadCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _usageLoadCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_usageLoadCommand = value;
			}
		}

		public IRelayCommand<object> UsageSaveCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _usageSaveCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_usageSaveCommand = value;
			}
		}

		public IRelayCommand<object> ContactorReadCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _contactorReadCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_contactorReadCommand = value;
			}
		}

		public IRelayCommand<object> ContactorSaveCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _contactorSaveCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_contactorSaveCommand = value;
			}
		}

		public IRelayCommand<object> ContactorResetCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _contactorResetCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_contactorResetCommand = value;
			}
		}

		public IRelayCommand<object> LoadGraphsCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _loadGraphsCommand;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_loadGraphsCommand = value;
			}
		}

		/// <summary>
		/// None of the commands is checked, so a null argument is simply stored. The baseInput
		/// argument must be non-null, because its members are read directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BP97Histogram(IRelayCommand<object> usageReadCommand, IRelayCommand<object> usageWriteCommand, IRelayCommand<object> usageLoadCommand, IRelayCommand<object> usageSaveCommand, IRelayCommand<object> contactorReadCommand, IRelayCommand<object> contactorSaveCommand, IRelayCommand<object> contactorResetCommand, IRelayCommand<object> loadGraphCommand, ObservableCollection<GridItem> rows, ObservableCollection<DTSFGridColumnInfo> columns, DTSFInput baseInput)
		{
			// Written to the field rather than through the private setter; the effect is the same
			// because that setter has no extra logic.
			_graphImagePaths = new ObservableCollection<string>();
			UsageReadCommand = usageReadCommand;
			UsageWriteCommand = usageWriteCommand;
			UsageLoadCommand = usageLoadCommand;
			UsageSaveCommand = usageSaveCommand;
			ContactorReadCommand = contactorReadCommand;
			ContactorSaveCommand = contactorSaveCommand;
			ContactorResetCommand = contactorResetCommand;
			LoadGraphsCommand = loadGraphCommand;
			// ReadOnlyObservableCollection wraps the source collection rather than copying it, so
			// rows the caller later adds or removes show up here and raise collection-change
			// events.
			Rows = new ReadOnlyObservableCollection<GridItem>(rows);
			Columns = new ReadOnlyObservableCollection<DTSFGridColumnInfo>(columns);
			// Goes through the notifying setter, so even the initial empty selection is assigned
			// via SetPropertyValue.
			SelectedRows = new ObservableCollection<object>();
			// Copies each base setting individually, so later changes to baseInput do not flow
			// into this object.
			base.Id = baseInput.Id;
			base.Type = baseInput.Type;
			base.ArgumentName = baseInput.ArgumentName;
			base.IsHidden = baseInput.IsHidden;
			base.DefaultValue = baseInput.DefaultValue;
			base.Action = baseInput.Action;
			base.DisplayOrder = baseInput.DisplayOrder;
		}
	}
}
