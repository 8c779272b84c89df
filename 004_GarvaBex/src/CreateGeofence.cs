/*
 * A dialog that collects a geofence centre and a radius in metres. The centre is entered either as
 * separate latitude and longitude boxes or as one "lat, lon" string, and the radio buttons swap
 * which inputs are visible. Every TextChanged handler writes a message, or an empty string, into
 * errorProvider1. IsErrorProviderEmpty then reads those messages, the box contents and the text
 * colours to decide whether SaveButton is enabled. Grey text marks a placeholder. The Enter
 * handlers clear it and the Leave handlers restore it, so a placeholder never counts as real
 * input.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

namespace GarvaBex
{
  public partial class CreateGeofence : Form
  {
    /// <summary>
    /// Filters the combined coordinate box, which is meant to accept digits, dot, minus, comma and
    /// space.
    /// </summary>
    private TextMask latLonMask = new TextMask("0-9|.|-|,|space");

    public CreateGeofence()
    {
      this.InitializeComponent();
      // The placeholders are painted LightGray. IsErrorProviderEmpty demands WindowText, so Save
      // stays disabled until the user types real values.
      this.CoordFromGoogle.Text = "58.123456, 56.123456";
      this.CoordFromGoogle.ForeColor = Color.LightGray;
      this.lat.Text = "58.123456";
      this.lat.ForeColor = Color.LightGray;
      this.lon.Text = "56.123456";
      this.lon.ForeColor = Color.LightGray;
    }

    private void lat_TextChanged(object sender, EventArgs e)
    {
      // double.TryParse uses the current culture, so the separator is normalised first. For
      // example, with a "," culture, "58.5" becomes "58,5".
      this.lat.Text = CulturalTransform.ReplaceSeparator(this.lat.Text);
      // Assigning Text puts the caret at the start, so it is moved back to the end.
      this.lat.SelectionStart = this.lat.Text.Length;
      double result1;
      if (!double.TryParse(this.lat.Text, out result1) || !GeofenceHelper.IsLatValid(result1))
      {
        this.errorProvider1.SetError((Control) this.lat, "Введите корректную широту");
        this.errorProvider1.SetIconPadding((Control) this.lat, 3);
      }
      else
        this.errorProvider1.SetError((Control) this.lat, string.Empty);
      // Recomputes Save from the whole form, because errors on the other boxes also block it.
      if (this.IsErrorProviderEmpty())
        this.SaveButton.Enabled = true;
      else
        this.SaveButton.Enabled = false;
    }

    private void lon_TextChanged(object sender, EventArgs e)
    {
      this.lon.Text = CulturalTransform.ReplaceSeparator(this.lon.Text);
      this.lon.SelectionStart = this.lon.Text.Length;
      double result = -99999.0;
      if (!double.TryParse(this.lon.Text, out result) || !GeofenceHelper.IsLonValid(result))
      {
        this.errorProvider1.SetError((Control) this.lon, "Введите корректную долготу");
        this.errorProvider1.SetIconPadding((Control) this.lon, 3);
      }
      else
        this.errorProvider1.SetError((Control) this.lon, string.Empty);
      if (this.IsErrorProviderEmpty())
        this.SaveButton.Enabled = true;
      else
        this.SaveButton.Enabled = false;
    }

    private void button1_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Yes;
      this.Close();
    }

    /// <summary>
    /// Ignores the Checked value and always shows the combined-coordinate layout. The radius box
    /// stays visible in both modes.
    /// </summary>
    private void radioButton2_CheckedChanged(object sender, EventArgs e)
    {
      this.lat.Visible = false;
      this.lon.Visible = false;
      this.labelLat.Visible = false;
      this.labelLon.Visible = false;
      this.labelLatLon.Visible = true;
      this.CoordFromGoogle.Visible = true;
      // IsErrorProviderEmpty checks different boxes per mode, so switching modes must re-evaluate
      // Save.
      if (this.IsErrorProviderEmpty())
        this.SaveButton.Enabled = true;
      else
        this.SaveButton.Enabled = false;
    }

    private void radioButton1_CheckedChanged(object sender, EventArgs e)
    {
      this.lat.Visible = true;
      this.lon.Visible = true;
      this.labelLat.Visible = true;
      this.labelLon.Visible = true;
      this.labelLatLon.Visible = false;
      this.CoordFromGoogle.Visible = false;
      if (this.IsErrorProviderEmpty())
        this.SaveButton.Enabled = true;
      else
        this.SaveButton.Enabled = false;
    }

    private void CoordFromGoogle_TextChanged(object sender, EventArgs e)
    {
      // Reassigning the filtered text moves the caret, so its position is saved and restored.
      int selectionStart = this.CoordFromGoogle.SelectionStart;
      this.CoordFromGoogle.Text = this.latLonMask.FilterText(this.CoordFromGoogle.Text);
      this.CoordFromGoogle.Select(selectionStart, 0);
      // Requires exactly one comma with at least one character after it. For "58.1, 56.2", IndexOf
      // is 4 and the length of 10 exceeds 5, so it passes.
      if (this.CoordFromGoogle.Text.Count<char>((Func<char, bool>) (x => x == ',')) == 1 && this.CoordFromGoogle.Text.Length > this.CoordFromGoogle.Text.IndexOf(',') + 1)
      {
        // Spaces are stripped before splitting, so "58.1, 56.2" yields "58.1" and "56.2".
        string[] strArray = this.CoordFromGoogle.Text.Replace(" ", "").Split(',');
        if (GeofenceHelper.IsCoordinateStringValid(strArray[0]) && GeofenceHelper.IsCoordinateStringValid(strArray[1]))
        {
          this.errorProvider1.SetError((Control) this.CoordFromGoogle, string.Empty);
          double result1;
          double.TryParse(CulturalTransform.ReplaceSeparator(strArray[0]), out result1);
          double result2;
          double.TryParse(CulturalTransform.ReplaceSeparator(strArray[1]), out result2);
          // On success, Save is enabled and the method returns directly, without going through
          // IsErrorProviderEmpty or the radius state.
          if (GeofenceHelper.IsLatValid(result1) && GeofenceHelper.IsLonValid(result2))
          {
            this.errorProvider1.SetError((Control) this.CoordFromGoogle, string.Empty);
            this.SaveButton.Enabled = true;
            return;
          }
          // The message quotes the literals -85 to 85 and -179.9 to 179.9.
          this.errorProvider1.SetError((Control) this.CoordFromGoogle, string.Format("Широта ограничена от {0} до {1},", (object) -85.0, (object) 85.0) + string.Format(" Долгота - от {0} до {1}", (object) -179.9, (object) 179.9));
          this.errorProvider1.SetIconPadding((Control) this.CoordFromGoogle, 3);
        }
        else
        {
          this.errorProvider1.SetError((Control) this.CoordFromGoogle, "Введите корректное значение широты и долготы");
          this.errorProvider1.SetIconPadding((Control) this.CoordFromGoogle, 3);
        }
      }
      else
      {
        this.errorProvider1.SetError((Control) this.CoordFromGoogle, "Введите корректное значение широты и долготы");
        this.errorProvider1.SetIconPadding((Control) this.CoordFromGoogle, 3);
      }
      // Each path that reaches here has set an error, so Save is disabled.
      this.SaveButton.Enabled = false;
    }

    /// <summary>
    /// True only when the active mode's boxes have no error, are non-empty and are in WindowText
    /// rather than placeholder grey. The radius must also be error-free and non-empty, unless it is
    /// hidden.
    /// </summary>
    private bool IsErrorProviderEmpty()
    {
      if (this.radioButton1.Checked && this.errorProvider1.GetError((Control) this.lat) == string.Empty && this.errorProvider1.GetError((Control) this.lon) == string.Empty && (this.errorProvider1.GetError((Control) this.rad) == string.Empty && this.lat.Text != string.Empty && this.lon.Text != string.Empty) && (!(this.rad.Text == string.Empty) || !this.rad.Visible) && (this.lat.ForeColor == Color.FromKnownColor(KnownColor.WindowText) && this.lon.ForeColor == Color.FromKnownColor(KnownColor.WindowText) && this.rad.ForeColor == Color.FromKnownColor(KnownColor.WindowText)))
        return true;
      if (this.radioButton2.Checked && this.errorProvider1.GetError((Control) this.CoordFromGoogle) == string.Empty && this.errorProvider1.GetError((Control) this.rad) == string.Empty && this.CoordFromGoogle.Text != string.Empty && (!(this.rad.Text == string.Empty) || !this.rad.Visible) && (this.CoordFromGoogle.ForeColor == Color.FromKnownColor(KnownColor.WindowText) && this.rad.ForeColor == Color.FromKnownColor(KnownColor.WindowText)))
        return true;
      return false;
    }

    private void rad_TextChanged(object sender, EventArgs e)
    {
      int result;
      // The radius must be a whole number. The designer caps input at 5 characters.
      if (!int.TryParse(this.rad.Text, out result))
      {
        this.errorProvider1.SetError((Control) this.rad, "Введите корректное значение радиуса");
        this.errorProvider1.SetIconPadding((Control) this.rad, 3);
      }
      else if (GeofenceHelper.IsRadValid(result))
        this.errorProvider1.SetError((Control) this.rad, string.Empty);
      else
      {
        // The message quotes a range of 10 to 65000 metres.
        this.errorProvider1.SetError((Control) this.rad, string.Format("Радиус должен задаваться в пределах от {0} до {1} метров", (object) "10", (object) "65000"));
        this.errorProvider1.SetIconPadding((Control) this.rad, 3);
      }
      if (this.IsErrorProviderEmpty())
        this.SaveButton.Enabled = true;
      else
        this.SaveButton.Enabled = false;
    }

    private void latLon_KeyPress(object sender, KeyPressEventArgs e)
    {
    }

    /// <summary>
    /// Fires only while the placeholder is shown. The text is cleared before the colour changes, so
    /// the resulting TextChanged still sees grey and keeps Save disabled.
    /// </summary>
    private void latLon_Enter(object sender, EventArgs e)
    {
      if (this.CoordFromGoogle.ForeColor != Color.LightGray)
        return;
      this.CoordFromGoogle.Text = "";
      this.CoordFromGoogle.ForeColor = Color.FromKnownColor(KnownColor.WindowText);
    }

    /// <summary>
    /// Restores the placeholder only when the box was left empty. The colour is set before the
    /// text, so validation of the placeholder runs while it is grey and cannot enable Save.
    /// </summary>
    private void latLon_Leave(object sender, EventArgs e)
    {
      if (!(this.CoordFromGoogle.Text == ""))
        return;
      this.CoordFromGoogle.ForeColor = Color.LightGray;
      this.CoordFromGoogle.Text = "58.123456, 56.123456";
    }

    /// <summary>
    /// Same placeholder handling as the combined box, applied to latitude.
    /// </summary>
    private void lat_Enter(object sender, EventArgs e)
    {
      if (this.lat.ForeColor != Color.LightGray)
        return;
      this.lat.Text = "";
      this.lat.ForeColor = Color.FromKnownColor(KnownColor.WindowText);
    }

    /// <summary>
    /// Puts back the grey latitude placeholder when the box is left empty.
    /// </summary>
    private void lat_Leave(object sender, EventArgs e)
    {
      if (!(this.lat.Text == ""))
        return;
      this.lat.ForeColor = Color.LightGray;
      this.lat.Text = "58.123456";
    }

    /// <summary>
    /// Same placeholder handling, applied to longitude.
    /// </summary>
    private void lon_Enter(object sender, EventArgs e)
    {
      if (this.lon.ForeColor != Color.LightGray)
        return;
      this.lon.Text = "";
      this.lon.ForeColor = Color.FromKnownColor(KnownColor.WindowText);
    }

    /// <summary>
    /// Puts back the grey longitude placeholder when the box is left empty.
    /// </summary>
    private void lon_Leave(object sender, EventArgs e)
    {
      if (!(this.lon.Text == ""))
        return;
      this.lon.ForeColor = Color.LightGray;
      this.lon.Text = "56.123456";
    }

    private void rad_Enter(object sender, EventArgs e)
    {
    }

    private void rad_Leave(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Shows the enabled state through the background colour, and it runs on every Enabled change
    /// made by the validators.
    /// </summary>
    private void button1_EnabledChanged(object sender, EventArgs e)
    {
      if (this.SaveButton.Enabled)
        this.SaveButton.BackColor = Color.FromArgb(0, 162, 208);
      else
        this.SaveButton.BackColor = Color.FromKnownColor(KnownColor.Control);
    }
  }
}
