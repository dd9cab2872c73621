/*
 * Holds the display state for one tooth: a selection toggle, an id label and six value texts. The
 * six texts start as the GetString462 placeholder. ApplyDisplayLabels and ApplyAlternateLabels
 * overwrite them with fixed label sets, ClearLabels restores the placeholder, and the four
 * Show…Measures methods fill them from data. Each Show method passes a position and a rotation
 * vector through ComputeLabelledValues, then writes the six results to ValueText1 through
 * ValueText6 in the order pos.x, pos.y, pos.z, rot.x, rot.y, rot.z. The Show methods differ only
 * in their EpsilonEqual arguments, their replacement string and their number format string.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.App;
using StringTables;


/// <summary>
/// 代表患者口腔中的一片口内牙(或空牙位)的数据背景信息(显示界面的与数据相关背景vm)
/// </summary>
public class ToothViewModel : TalmeroViewModel
{
    public void ApplyDisplayLabels()
    {
        ValueText1.Text = StringTable.GetString456();
        ValueText2.Text = StringTable.GetString457();
        ValueText3.Text = StringTable.GetString458();
        ValueText4.Text = StringTable.GetString459();
        ValueText5.Text = StringTable.GetString460();
        ValueText6.Text = StringTable.GetString461();
    }

    ToothId _tooth;

    public ToothViewModel(ToothId toothId)
    {
        Tooth = toothId;
        SelectionToggle.IsOn = false;
        // The id label shows the ToothId's ToString form.
        ToothIdText.Text = toothId.ToString();
        ValueText4.Text = StringTable.GetString462();
        ValueText6.Text = StringTable.GetString462();
        ValueText5.Text = StringTable.GetString462();
        ValueText3.Text = StringTable.GetString462();
        ValueText1.Text = StringTable.GetString462();
        ValueText2.Text = StringTable.GetString462();
    }

    public void ApplyAlternateLabels()
    {
        ValueText1.Text = StringTable.GetString463();
        ValueText2.Text = StringTable.GetString464();
        ValueText3.Text = StringTable.GetString465();
        ValueText4.Text = StringTable.GetString466();
        ValueText5.Text = StringTable.GetString467();
        ValueText6.Text = StringTable.GetString468();
    }

    public ToothId Tooth
    {
        // SetProperty takes the property name from the string table; the constructor sets Tooth
        // first.
        set => SetProperty(ref _tooth, value, StringTable.GetString469());
        get => _tooth;
    }

    /// <summary>
    /// The sign of each component picks its label: above 1.1920928955078125e-07 one string, below
    /// the negative of that another, and GetString30 in between. The magnitude is always the
    /// absolute value. For example, pos.x = -0.5 gives (GetString470, 0.5) and pos.x = 1e-8 gives
    /// (GetString30, 1e-8). rot.x uses the same label pair as pos.z, and rot.y and rot.z use the
    /// pair of pos.x.
    /// </summary>
    List<(string label, double magnitude)> ComputeLabelledValues(Vector3d pos, Vector3d rot)
    {
        return new List<(string label, double magnitude)>(6)
        {
            (pos.x > 1.1920928955078125e-07 ? StringTable.GetString471() : pos.x < -1.1920928955078125e-07 ? StringTable.GetString470() : StringTable.GetString30(),Math.Abs(pos.x)),
            (pos.y > 1.1920928955078125e-07 ? StringTable.GetString473(): pos.y < -1.1920928955078125e-07 ? StringTable.GetString472(): StringTable.GetString30() ,Math.Abs(pos.y)),
            (pos.z > 1.1920928955078125e-07 ? StringTable.GetString475(): pos.z < -1.1920928955078125e-07 ? StringTable.GetString474(): StringTable.GetString30() ,Math.Abs(pos.z)),
            (rot.x > 1.1920928955078125e-07 ? StringTable.GetString475() : rot.x < -1.1920928955078125e-07 ? StringTable.GetString474() : StringTable.GetString30() ,Math.Abs(rot.x)),
            (rot.y > 1.1920928955078125e-07 ? StringTable.GetString471() : rot.y < -1.1920928955078125e-07 ? StringTable.GetString470() : StringTable.GetString30(),Math.Abs(rot.y)),
            (rot.z > 1.1920928955078125e-07 ? StringTable.GetString471() : rot.z < -1.1920928955078125e-07 ? StringTable.GetString470() : StringTable.GetString30(),Math.Abs(rot.z)),
        };
    }

    public void ShowPrimaryMeasures(Vector3d pos, Vector3d rot)
    {
        var listWithPresentation = ComputeLabelledValues(pos, rot);

        List<string> listWithText = new List<string>();

        // When EpsilonEqual matches, a fixed string replaces the entry; otherwise the sign label
        // is put in front of the magnitude formatted with GetString495.
        foreach (var (label, magnitude) in listWithPresentation)
        {
            if (TalmeroMath.EpsilonEqual(magnitude, 5882, -6722))
            {
                listWithText.Add(StringTable.GetString494());
            }
            else
            {
                listWithText.Add(label + magnitude.ToString(StringTable.GetString495()));
            }
        }

        // ComputeLabelledValues always returns six pairs and each adds one entry, so indices 0 to
        // 5 are always in range.
        ValueText1.Text = listWithText[0];
        ValueText2.Text = listWithText[1];
        ValueText3.Text = listWithText[2];
        ValueText4.Text = listWithText[3];
        ValueText5.Text = listWithText[4];
        ValueText6.Text = listWithText[5];
    }

    public void ShowSecondaryMeasures(Vector3d pos, Vector3d rot)
    {
        var listWithPresentation = ComputeLabelledValues(pos, rot);

        List<string> listWithText = new List<string>();

        foreach (var (label, magnitude) in listWithPresentation)
        {
            // This follows the same pattern as ShowPrimaryMeasures, with its own EpsilonEqual
            // arguments, replacement string and GetString497 format.
            if (TalmeroMath.EpsilonEqual(magnitude, -2830, 541))
            {
                listWithText.Add(StringTable.GetString496());
            }
            else
            {
                listWithText.Add(label + magnitude.ToString(StringTable.GetString497()));
            }
        }

        ValueText1.Text = listWithText[0];
        ValueText2.Text = listWithText[1];
        ValueText3.Text = listWithText[2];
        ValueText4.Text = listWithText[3];
        ValueText5.Text = listWithText[4];
        ValueText6.Text = listWithText[5];

    }



    public void ShowZeroMeasures(Vector3d pos, Vector3d rot)
    {
        var listWithPresentation = ComputeLabelledValues(pos, rot);

        List<string> listWithText = new List<string>();

        foreach (var (label, magnitude) in listWithPresentation)
        {
            // Magnitudes within 1.1920928955078125e-07 of zero show the same placeholder the
            // constructor uses. For example, rot.y = 5e-8 shows the placeholder, while rot.y = -2
            // shows GetString470 followed by 2 in the GetString498 format.
            if (TalmeroMath.EpsilonEqual(magnitude, 0, 1.1920928955078125e-07))
            {
                listWithText.Add(StringTable.GetString462());
            }
            else
            {
                listWithText.Add(label + magnitude.ToString(StringTable.GetString498()));
            }
        }

        ValueText1.Text = listWithText[0];
        ValueText2.Text = listWithText[1];
        ValueText3.Text = listWithText[2];
        ValueText4.Text = listWithText[3];
        ValueText5.Text = listWithText[4];
        ValueText6.Text = listWithText[5];
    }

    public void ShowTertiaryMeasures(Vector3d pos, Vector3d rot)
    {
        var listWithPresentation = ComputeLabelledValues(pos, rot);

        List<string> listWithText = new List<string>();

        foreach (var (label, magnitude) in listWithPresentation)
        {
            // This is the same pattern again, with GetString517 as the replacement and
            // GetString518 as the format.
            if (TalmeroMath.EpsilonEqual(magnitude, 2105, -9153))
            {
                listWithText.Add(StringTable.GetString517());
            }
            else
            {
                listWithText.Add(label + magnitude.ToString(StringTable.GetString518()));
            }
        }

        ValueText1.Text = listWithText[0];
        ValueText2.Text = listWithText[1];
        ValueText3.Text = listWithText[2];
        ValueText4.Text = listWithText[3];
        ValueText5.Text = listWithText[4];
        ValueText6.Text = listWithText[5];
    }

    public void ClearLabels()
    {
        // Every value text goes back to the constructor's placeholder, undoing any label set or
        // measure.
        ValueText1.Text = StringTable.GetString462();
        ValueText2.Text = StringTable.GetString462();
        ValueText3.Text = StringTable.GetString462();
        ValueText4.Text = StringTable.GetString462();
        ValueText5.Text = StringTable.GetString462();
        ValueText6.Text = StringTable.GetString462();
    }

    /// <summary>
    /// The constructor sets this toggle off.
    /// </summary>
    public readonly TalmeroToggleVM SelectionToggle = new TalmeroToggleVM();

    public readonly TalmeroTextVM ToothIdText = new TalmeroTextVM();

    /// <summary>
    /// ValueText1 to ValueText6 receive the six entries in pos.x, pos.y, pos.z, rot.x, rot.y, rot.z
    /// order whenever a Show method runs.
    /// </summary>
    public readonly TalmeroTextVM ValueText1 = new TalmeroTextVM();

    public readonly TalmeroTextVM ValueText2 = new TalmeroTextVM();

    public readonly TalmeroTextVM ValueText3 = new TalmeroTextVM();

    public readonly TalmeroTextVM ValueText4 = new TalmeroTextVM();

    public readonly TalmeroTextVM ValueText5 = new TalmeroTextVM();

    public readonly TalmeroTextVM ValueText6 = new TalmeroTextVM();
}
