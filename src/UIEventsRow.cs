/*
 * Shows one game event as a row with its name, description, background and a localized "when"
 * text. `Set` fills the row once. `Update` then checks the event every frame and enables the row's
 * button only while the event is running. When the event has finished, `Update` also replaces the
 * date text.
 */
using System;
using BattleLib.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class UIEventsRow : MonoBehaviour
{
    public Image UIImage;
    public Text UIName;
    public Text UIDescription;
    public Text UIWhen;
    public UIRemoteImage UIBackground;

    public GameEvent LinkedEvent {
        get;
        private set;
    }

    /// <summary>
    /// Cached in `Start`, so `Update` does nothing until `Start` has run on a row that has a
    /// `Button`.
    /// </summary>
    private Button button;

    private void Start()
    {
        this.button = base.GetComponent<Button>();
    }

    private void Update()
    {
        // A finished event disables the button and shows "Evento terminato" in place of the dates.
        // An event that has not started yet is also disabled, but it keeps its date text.
        if (this.LinkedEvent != null && this.button != null)
        {
            if (this.LinkedEvent.IsFinished())
            {
                this.button.interactable = false;
                this.UIWhen.text = "Evento terminato";
            }
            else if (this.LinkedEvent.IsStarted())
            {
                this.button.interactable = true;
            }
            else
            {
                this.button.interactable = false;
            }
        }
    }

    public void Set(GameEvent e)
    {
        this.LinkedEvent = e;
        // A null event only clears `LinkedEvent`, and the texts and background keep their previous
        // values.
        if (e != null)
        {
            Color background;
            if (!ColorUtility.TryParseHtmlString(e.Background, out background))
            {
                background = Color.white;
            }
            // Values starting with "http" are passed to the remote image as full URLs. Other
            // values are resolved under "GameEvents/". A null or empty value uses the default
            // plate background.
            if (!string.IsNullOrEmpty(e.BackgroundImage))
            {
                if (e.BackgroundImage.StartsWith("http"))
                {
                    this.UIBackground.SetImage(e.BackgroundImage);
                }
                else
                {
                    this.UIBackground.SetImage("GameEvents/" + e.BackgroundImage);
                }
            }
            else
            {
                this.UIBackground.SetImage("GameEvents/plate_background");
            }
            // Dates are printed in local time, but the same-day test and the hour and minute
            // checks below read the unconverted `StartTime` and `FinishTime`.
            DateTime startTimelocal = e.StartTime.ToLocalTime();
            DateTime finishTimelocal = e.FinishTime.ToLocalTime();
            this.UIName.text = e.Name;
            this.UIDescription.text = e.Description;
            string text = string.Empty;
            // A one-day event reads, for example, "Il 05/03/2025 dalle 09:30". A start at exactly
            // midnight drops the " dalle" part, and seconds are ignored by that check.
            if (e.StartTime.Date == e.FinishTime.Date)
            {
                text = "Il " + UIEventsRow.GetDatetime(startTimelocal);
                if (this.LinkedEvent.StartTime.TimeOfDay.Hours > 0 || this.LinkedEvent.StartTime.TimeOfDay.Minutes > 0)
                {
                    text = text + " dalle " + string.Format("{0:00}", startTimelocal.Hour) + ":" + string.Format("{0:00}", startTimelocal.Minute);
                }
            }
            else
            {
                // Over several days, a start that is not at midnight shows its date and hour, for
                // example "Dal 05/03/2025 alle 09:30 al 07/03/2025 alle 18:00"; a midnight start or
                // finish shows the date alone.
                if (this.LinkedEvent.StartTime.TimeOfDay.Hours > 0 || this.LinkedEvent.StartTime.TimeOfDay.Minutes > 0)
                {
                    text = text + "Dal " + UIEventsRow.GetDatetime(startTimelocal) + " alle " + string.Format("{0:00}", startTimelocal.Hour) + ":" + string.Format("{0:00}", startTimelocal.Minute);
                }
                else
                {
                    text = "Dal " + UIEventsRow.GetDatetime(startTimelocal);
                }
                if (this.LinkedEvent.FinishTime.TimeOfDay.Hours > 0 || this.LinkedEvent.FinishTime.TimeOfDay.Minutes > 0)
                {
                    text = text + " al " + UIEventsRow.GetDatetime(finishTimelocal) + " alle " + string.Format("{0:00}", finishTimelocal.Hour) + ":" + string.Format("{0:00}", finishTimelocal.Minute);
                }
                else
                {
                    text = text + " al " + UIEventsRow.GetDatetime(finishTimelocal);
                }
            }
            this.UIWhen.text = text;
        }
    }

    /// <summary>
    /// Pads day and month to two digits and prints the year as is, for example 5 March 2025 gives
    /// "05/03/2025".
    /// </summary>
    private static string GetDatetime(DateTime dateTime)
    {
        return string.Format("{0:00}", dateTime.Day) + "/" + string.Format("{0:00}", dateTime.Month) + "/" + dateTime.Year;
    }
}
