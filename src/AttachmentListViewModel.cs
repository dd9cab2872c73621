/*
 * View models for an attachment editing panel, a movement settings panel and the view options
 * panel that owns both. ViewOptionsViewModel creates one MovementSettingsViewModel and one
 * AttachmentListViewModel, and wires its three view toggles to plan edit and IPR commands.
 * AttachmentListViewModel keeps an observable list of AttachmentViewModel rows and exposes that
 * list's change event. It also wraps undo and redo of its edit history so the undo and redo
 * buttons are re-evaluated after each run. Most controls start non-interactable or hidden, and the
 * options panel itself starts hidden.
 */
using System;
using System.Collections.Generic;
using Talmero.App;
using Talmero.Core;
using static StringTables.StringTable;

public class AttachmentListViewModel : TalmeroViewModel
{
	/// <summary>
	/// Range values are limited to 1 through 8, and the offset below to -4 through 4. All four
	/// start non-interactable, and nothing in this class enables them.
	/// </summary>
	public readonly TalmeroNumericVM FirstRangeNumeric = new TalmeroNumericVM()
	{
		Interactable = false,
		MinValueFloat = 1,
		MaxValueFloat = 8,
	};

	public readonly TalmeroNumericVM SecondRangeNumeric = new TalmeroNumericVM()
	{
		Interactable = false,
		MinValueFloat = 1,
		MaxValueFloat = 8,
	};

	public readonly TalmeroNumericVM ThirdRangeNumeric = new TalmeroNumericVM()
	{
		Interactable = false,
		MinValueFloat = 1,
		MaxValueFloat = 8,
	};
	
	public readonly TalmeroNumericVM OffsetNumeric = new TalmeroNumericVM()
	{
		Interactable = false,
		MinValueFloat = -4,
		MaxValueFloat = 4,
	};


	/// <summary>
	/// Add and remove both start hidden and inactive, and nothing in this class turns them on.
	/// </summary>
	public readonly TalmeroButtonVM AddAttachmentButton = new TalmeroButtonVM()
	{
		Interactable = false,
		Visible = false,
	};

	public readonly TalmeroButtonVM RemoveAttachmentButton = new TalmeroButtonVM()
	{
		Interactable = false,
		Visible = false,
	};

	public readonly TalmeroButtonVM ApplyButton = new TalmeroButtonVM()
	{
		Interactable = false,
	};

	/// <summary>
	/// The id of the attachment edits' undo/redo history; it is cleared when a plan edit ends.
	/// </summary>
	public const int UndoRedoCommandID = 1;

	/// <summary>
	/// Undo and redo start inactive and only change through WithUndoRedoButtons, after a command
	/// has run on history UndoRedoCommandID.
	/// </summary>
	public readonly TalmeroButtonVM UndoButton = new TalmeroButtonVM()
	{
		Interactable = false,
	};

	public readonly TalmeroButtonVM RedoButton = new TalmeroButtonVM()
	{
		Interactable = false,
	};

	internal readonly TalmeroObservableList<AttachmentViewModel> Attachments = new TalmeroObservableList<AttachmentViewModel>();

	public IReadOnlyList<AttachmentViewModel> AttachmentItems => Attachments;

	public AttachmentListViewModel()
	{
		// The factory method itself is stored, not a command, so a new edit command is built from
		// the selection as it stands at each click.
		ApplyButton.clickCommandFunc = AttachEditCommand.CreateFromSelection;
		// Undo and redo go through WithUndoRedoButtons so that both buttons are re-evaluated after
		// the history changes. A bare UndoRedoCommand would leave them showing the old state.
		UndoButton.clickCommandFunc = () => WithUndoRedoButtons(new UndoRedoCommand(UndoRedoCommandID, UndoRedoCommand.Type.Undo));
		RedoButton.clickCommandFunc = () => WithUndoRedoButtons(new UndoRedoCommand(UndoRedoCommandID, UndoRedoCommand.Type.Redo));
	}

	/// <summary>
	/// Runs the command on the attachment edits' history, then lets each button act only while its
	/// side of the history holds an entry.
	/// </summary>
	public ICommand WithUndoRedoButtons(UndoRedoCommand command)
	{
		// The refresh is sequenced after the command, so CanUndo and CanRedo read the history
		// after the undo or redo. For example, after undoing the only entry, Undo turns off and
		// Redo turns on.
		return new CommandSequence(command, new ActionCommand(() =>
		{
			UndoButton.Interactable = UndoRedoCommand.CanUndo(UndoRedoCommandID);
			RedoButton.Interactable = UndoRedoCommand.CanRedo(UndoRedoCommandID);
		}));
	}
	
	/// <summary>
	/// Handlers are added straight to the list's own CollectionChanged. They stay attached until
	/// removed here or until DisposeImpl strips all of them.
	/// </summary>
	public event EventHandler<CollectionChangedEventArgs<AttachmentViewModel>> AttachmentsChanged
	{
		add => Attachments.CollectionChanged += value;
		remove => Attachments.CollectionChanged -= value;
	}

	protected override void DisposeImpl()
	{
		// Clearing runs before RemoveAllEvents, so handlers attached through AttachmentsChanged
		// are still attached while the list empties.
		Attachments.Clear();

		FirstRangeNumeric.Dispose();
		SecondRangeNumeric.Dispose();
		ThirdRangeNumeric.Dispose();
		OffsetNumeric.Dispose();

		Attachments.RemoveAllEvents();
	}
}

/// <summary>
/// One attachment row holding a type, a source and a label, each set through SetProperty with its
/// own name string, plus a toggle for selecting the row.
/// </summary>
public class AttachmentViewModel : TalmeroViewModel
{
	private AttachType _type;
	private AttachSource _source;
	private string _label;

	public readonly TalmeroToggleVM SelectToggle = new();

	public AttachmentViewModel(AttachType type, AttachSource source, string label)
	{
		_type = type;
		_source = source;
		_label = label;
	}

	public AttachType AttachType
	{
		get { return _type; }
		set { SetProperty(ref _type, value, GetString431(), true); }
	}

	public AttachSource AttachSource
	{
		get { return _source; }
		set { SetProperty(ref _source, value, GetString432(), true); }
	}

	public string Label
	{
		get { return _label; }
		set { SetProperty(ref _label, value, GetString433(), true); }
	}
}

public class MovementSettingsViewModel : TalmeroViewModel
{
	public readonly TalmeroTextVM DescriptionText = new TalmeroTextVM()
	{
		PlainTextMode = false,
	};

	/// <summary>
	/// Scale and ratio run from 0.1 to 1, are shown to one decimal and start at 0.5. Scale shares
	/// its postfix with the translations, and ratio shares its postfix with the rotations.
	/// </summary>
	public readonly TalmeroNumericVM ScaleNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = 0.1f,
		MaxValueFloat = 1f,
		ValueFloat = 0.5f,
		DecimalPlaces = 1,
		PostFix = GetString434()
	};

	public readonly TalmeroNumericVM RatioNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = 0.1f,
		MaxValueFloat = 1f,
		ValueFloat = 0.5f,
		DecimalPlaces = 1,
		PostFix = GetString435()
	};

	/// <summary>
	/// Translations range over -10 to 10, and the rotations below over -180 to 180. No start value
	/// or decimal places are set here.
	/// </summary>
	public readonly TalmeroNumericVM TranslationXNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = -10f,
		MaxValueFloat = 10f,
		PostFix = GetString434()
	};

	public readonly TalmeroNumericVM TranslationYNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = -10f,
		MaxValueFloat = 10f,
		PostFix = GetString434()
	};

	public readonly TalmeroNumericVM TranslationZNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = -10f,
		MaxValueFloat = 10f,
		PostFix = GetString434()
	};

	public readonly TalmeroNumericVM RotationXNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = -180f,
		MaxValueFloat = 180f,
		PostFix = GetString435()
	};

	public readonly TalmeroNumericVM RotationYNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = -180f,
		MaxValueFloat = 180f,
		PostFix = GetString435()
	};

	public readonly TalmeroNumericVM RotationZNumeric = new TalmeroNumericVM()
	{
		NumericType = NumericType.Float,
		MinValueFloat = -180f,
		MaxValueFloat = 180f,
		PostFix = GetString435()
	};
}

public class ViewOptionsViewModel : TalmeroViewModel
{
	/// <summary>
	/// Only the first view toggle starts on.
	/// </summary>
	public readonly TalmeroToggleVM FirstViewToggle = new TalmeroToggleVM()
	{
		IsOn = true,
	};

	public readonly TalmeroToggleVM SecondViewToggle = new TalmeroToggleVM();

	public readonly TalmeroToggleVM ThirdViewToggle = new TalmeroToggleVM();

	public readonly MovementSettingsViewModel MovementSettings = new MovementSettingsViewModel();

	public readonly AttachmentListViewModel AttachmentSettings = new AttachmentListViewModel();

	public ViewOptionsViewModel()
	{
		// The first two toggles hand over the factory methods themselves, so a fresh plan edit
		// command is made on each click.
		FirstViewToggle.clickCommandFunc = PlanEditCommand.CreateChangeMovements;
		SecondViewToggle.clickCommandFunc = PlanEditCommand.CreateChangeAttachments;
		// The IPR handler shows the labels by the toggle's state, so the click turns it first.
		ThirdViewToggle.clickCommandFunc = () =>
		{
			ThirdViewToggle.Toggle();
			return EditIprCommand.CreateToggle();
		};

		// The whole options panel starts hidden.
		Visible = false;
	}
	
}
