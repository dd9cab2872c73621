/*
 * Defines view models for a button, an image and a numeric input, each built on TalmeroViewModel
 * and routing most property writes through its SetProperty. The button hands out whatever command
 * its assigned factory builds. The image model takes file bytes or raw pixels and checks them. On
 * any failed check it logs an error and returns before touching its state. On success it records
 * the source kind, the size for raw pixels, and the bytes. The numeric model holds a float or int
 * value with bounds and a tick step, and changes that value only through commands that clamp the
 * requested value to the bounds.
 */
using System;
using System.Runtime.InteropServices;
using Talmero.Core;

namespace Talmero.App
{
	public class TalmeroButtonVM : TalmeroViewModel
	{
		public Func<ICommand> clickCommandFunc;

		/// <summary>
		/// Returns null when no factory is assigned. Otherwise the factory runs on every call and
		/// its result is returned as is.
		/// </summary>
		public ICommand ButtonClickedCommand()
		{
			return clickCommandFunc?.Invoke();
		}
	}

	public class TalmeroImageVM : TalmeroViewModel
	{
		/// <summary>
		/// Tells consumers how to read ImageData. File holds the file's bytes with no size
		/// recorded. RawDataByte holds pixel bytes from the byte or Colorb overloads. RawDataFloat
		/// holds Colorf pixels as bytes. None means cleared or never set.
		/// </summary>
		public enum ImageSource
		{
			None,
			File,
			RawDataByte,
			RawDataFloat,
		}
		public int Width => _width;
		public int Height => _height;

		/// <summary>
		/// One array serves every source kind; the Colorf and Colorb overloads store a new array
		/// produced by ToArray.
		/// </summary>
		private byte[] _imageData;

		public byte[] ImageData
		{
			// The fourth argument is false, which presumably changes how SetProperty notifies; it
			// is kept as-is for large arrays.
			get => _imageData; private set => SetProperty(ref _imageData, value, nameof(ImageData), false);
		}

		private ImageSource _imageSource;
		public ImageSource CurrentImageSource => _imageSource;

		private int _width, _height;

		/// <summary>
		/// Resets all three parts together, so a cleared model reports None, a 0x0 size and null
		/// data.
		/// </summary>
		public void ClearImage()
		{
			_imageSource = ImageSource.None;
			_width = 0;
			_height = 0;
			ImageData = null;
		}

		/// <summary>
		/// Width and Height are not changed here, so they keep the values from the last raw-data
		/// call or ClearImage.
		/// </summary>
		public void SetImageFromFile(byte[] fileData)
		{
			if (fileData == null || fileData.Length == 0) {
				TalmeroDebug.LogError("Invalid file data.");
				return;
			}

			_imageSource = ImageSource.File;
			ImageData = fileData;
		}

		/// <summary>
		/// On a read failure the source is reset to None, but the previous ImageData and size are
		/// kept.
		/// </summary>
		public void SetImageFromFile(string filePath)
		{
			if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath)) {
				TalmeroDebug.LogError("Invalid file path: " + filePath);
				return;
			}

			try {
				_imageSource = ImageSource.File;
				ImageData = System.IO.File.ReadAllBytes(filePath);
			}
			catch (Exception ex) {
				_imageSource = ImageSource.None;
				TalmeroDebug.LogError("Failed to read image file: " + ex.Message);
			}
		}

		public void SetImageFromRawData(byte[] rawData, int width, int height)
		{
			if (rawData == null || rawData.Length == 0) {
				TalmeroDebug.LogError("Invalid raw image data.");
				return;
			}

			if (width <= 0 || height <= 0) {
				TalmeroDebug.LogError($"Invalid image dimensions: {width}x{height}");
				return;
			}

			// Four bytes per pixel. Example: a 2x3 image needs 24 bytes.
			int expectedLength = width * height * 4;
			if (rawData.Length != expectedLength) {
				TalmeroDebug.LogError($"Raw data size does not match expected size for given dimensions. Expected: {expectedLength} bytes, Actual: {rawData.Length} bytes.");
				return;
			}

			_imageSource = ImageSource.RawDataByte;

			_width = width;
			_height = height;
			ImageData = rawData;
		}

		public void SetImageFromRawData(Colorf[] rawData, int width, int height)
		{
			if (rawData == null || rawData.Length == 0) {
				TalmeroDebug.LogError("Invalid raw image data.");
				return;
			}

			if (width <= 0 || height <= 0) {
				TalmeroDebug.LogError($"Invalid image dimensions: {width}x{height}");
				return;
			}

			// Here the length counts pixels, not bytes: a 2x3 image needs 6 Colorf values.
			int expectedLength = width * height;
			if (rawData.Length != expectedLength) {
				TalmeroDebug.LogError($"Raw data size does not match expected size for given dimensions. Expected: {expectedLength} pixels, Actual: {rawData.Length} pixels.");
				return;
			}

			_imageSource = ImageSource.RawDataFloat;

			_width = width;
			_height = height;
			// The pixel structs are reinterpreted as raw bytes, so the byte length equals the
			// pixel count times the Colorf size.
			ImageData = MemoryMarshal.AsBytes(rawData.AsSpan()).ToArray();
		}

		public void SetImageFromRawData(Colorb[] rawData, int width, int height)
		{
			if (rawData == null || rawData.Length == 0) {
				TalmeroDebug.LogError("Invalid raw image data.");
				return;
			}

			if (width <= 0 || height <= 0) {
				TalmeroDebug.LogError($"Invalid image dimensions: {width}x{height}");
				return;
			}

			int expectedLength = width * height;
			if (rawData.Length != expectedLength) {
				TalmeroDebug.LogError($"Raw data size does not match expected size for given dimensions. Expected: {expectedLength} pixels, Actual: {rawData.Length} pixels.");
				return;
			}

			// Colorb data is reported as RawDataByte, the same as the byte[] overload.
			_imageSource = ImageSource.RawDataByte;

			_width = width;
			_height = height;
			// The byte length is the pixel count times the size of Colorb.
			ImageData = MemoryMarshal.AsBytes(rawData.AsSpan()).ToArray();
		}
	}


	public class TalmeroNumericVM : TalmeroViewModel
	{
		/// <summary>
		/// Selects which value field, bounds and tick the tick commands use; the fields of the
		/// other type are kept but ignored.
		/// </summary>
		private NumericType _numericType = NumericType.Float;
		
		private float _valueFloat;
		private int _valueInt;

		/// <summary>
		/// By default the float range is 0 to 1 with a 0.1 tick, and the int range is 0 to 10 with
		/// a tick of 1.
		/// </summary>
		private float _maxValueFloat = 1.0f;
		private float _minValueFloat;

		private int _maxValueInt = 10;
		private int _minValueInt = 0;

		private int _decimalPlaces = 2;
		private string _postFix = string.Empty;

		private float _floatTick = 0.1f;
		private int _intTick = 1;


		private bool _inputFieldInteractable = true;
		private bool _upButtonInteractable = true;
		private bool _downButtonInteractable = true;
		private bool _sliderInteractable = true;

		public NumericType NumericType
		{
			get => _numericType; set => SetProperty(ref _numericType, value);
		}

		public float ValueFloat
		{
			get => _valueFloat; set => SetProperty(ref _valueFloat, value, nameof(ValueFloat), false);
		}

		public int ValueInt
		{
			get => _valueInt; set => SetProperty(ref _valueInt, value);
		}

		public int DecimalPlaces
		{
			get => _decimalPlaces; set => SetProperty(ref _decimalPlaces, value);
		}

		public string PostFix
		{
			get => _postFix; set => SetProperty(ref _postFix, value);
		}

		public float FloatTick
		{
			get => _floatTick; set => SetProperty(ref _floatTick, value);
		}

		public float MaxValueFloat
		{
			get => _maxValueFloat; set => SetProperty(ref _maxValueFloat, value);
		}

		public float MinValueFloat
		{
			get => _minValueFloat; set => SetProperty(ref _minValueFloat, value);
		}

		public int MaxValueInt
		{
			get => _maxValueInt; set => SetProperty(ref _maxValueInt, value);
		}

		public int MinValueInt
		{
			get => _minValueInt; set => SetProperty(ref _minValueInt, value);
		}

		public int IntTick
		{
			get => _intTick; set => SetProperty(ref _intTick, value);
		}

		/// <summary>
		/// These flags are only stored and announced here; nothing in this class reads them.
		/// </summary>
		public bool InputFieldInteractable
		{
			get => _inputFieldInteractable; set => SetProperty(ref _inputFieldInteractable, value);
		}

		public bool UpButtonInteractable
		{
			get => _upButtonInteractable; set => SetProperty(ref _upButtonInteractable, value);
		}


		public bool DownButtonInteractable
		{
			get => _downButtonInteractable; set => SetProperty(ref _downButtonInteractable, value);
		}

		public bool SliderInteractable
		{
			get => _sliderInteractable; set => SetProperty(ref _sliderInteractable, value);
		}

		/// <summary>
		/// Returns null for any NumericType other than Float or Int. The new value is clamped
		/// inside ValueChangeCommand.
		/// </summary>
		public ICommand UpTickCommand()
		{
			// The target is computed when the command is built, from the value at that moment.
			// Example: with ValueFloat 0.95, a 0.1 tick and bounds 0 to 1, the request is 1.05 and
			// the command sets 1.0.
			if (NumericType == NumericType.Float) return ValueChangeCommand(ValueFloat + _floatTick);
			if (NumericType == NumericType.Integer) return ValueChangeCommand(ValueInt + _intTick);
			return null;
		}

		public ICommand DownTickCommand()
		{
			if (NumericType == NumericType.Float) return ValueChangeCommand(ValueFloat - _floatTick);
			// Example: ValueInt 0 with a tick of 1 and MinValueInt 0 asks for -1, which the clamp
			// turns back into 0.
			if (NumericType == NumericType.Integer) return ValueChangeCommand(ValueInt - _intTick);
			return null;
		}

		public ICommand ValueChangeCommand(int value)
		{


			// When a handler is set, it builds the command from the clamped new value and the
			// current value, and ValueInt is not assigned here.
			if (intValueChangedCommand != null) {
				return intValueChangedCommand.Invoke(this,
					TalmeroMath.Clamp(value, MinValueInt, MaxValueInt),
					ValueInt);
			}


			// The default command clamps at execution time against the bounds current then.
			return new ActionCommand(() => {
				ValueInt = TalmeroMath.Clamp(value, MinValueInt, MaxValueInt);
			});

		}



		/// <summary>
		/// Float counterpart of the int overload. When floatValueChangedCommand is set, it receives
		/// this model, the new value clamped to MinValueFloat..MaxValueFloat and the current
		/// ValueFloat, and its command is returned. Otherwise the returned command assigns
		/// ValueFloat when run.
		/// </summary>
		public ICommand ValueChangeCommand(float value)
		{
			if (floatValueChangedCommand != null) {
				return floatValueChangedCommand.Invoke(this,
					TalmeroMath.Clamp(value, MinValueFloat, MaxValueFloat),
					ValueFloat);
			}

			return new ActionCommand(() => { ValueFloat = TalmeroMath.Clamp(value, MinValueFloat, MaxValueFloat); });

		}

		/// <summary>
		/// Optional command factories that replace the default assigning command. Their arguments
		/// are the model, the clamped new value and the value before the change.
		/// </summary>
		public Func<TalmeroNumericVM, float, float, ICommand> floatValueChangedCommand;
		public Func<TalmeroNumericVM, int, int, ICommand> intValueChangedCommand;
	}
}
