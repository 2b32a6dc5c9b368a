/*
 * Chooses which DataTemplate renders a chat item in a MAUI items control. The six template
 * properties are assigned from outside, and OnSelectTemplate picks among them first by the item's
 * DataKind string and then, for any other kind, by its SubDataKind string, falling back to
 * GenericTextTalkItem.
 */
using Microsoft.Maui.Controls;

namespace TalmeRix.Views;

public class CjatPELTAVIADataItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate? CCRunTextTalkItem
    {
        get; set;
    } = null;

    public DataTemplate? ARRunTextTalkItem
    {
        get; set;
    } = null;

    public DataTemplate? CPRRunTextTalkItem
    {
        get; set;
    } = null;

    public DataTemplate? GenericTextTalkItem
    {
        get; set;
    } = null;

    public DataTemplate? GenericContentTalkItem
    {
        get; set;
    } = null;

    public DataTemplate? TimestampTalkItem
    {
        get; set;
    } = null;


    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        var retTemplate = GenericTextTalkItem;
        // The cast throws InvalidCastException when the item is not a ChatPELTAVIAViewItem.
        var objItem = (ChatPELTAVIAViewItem)item;

        bool isUsingRunSettingsTemplate = false;
        switch (objItem.DataKind)
        {
            case "AddStartEval":
                retTemplate = TimestampTalkItem;
                break;

            case "AddEvalObjData":
                retTemplate = GenericContentTalkItem;
                break;

            default:

                // A null SubDataKind skips the inner switch and goes straight to the generic text
                // template.
                if(objItem.SubDataKind != null)
                {
                    switch (objItem.SubDataKind)
                    {
                        case "ARRun":
                            isUsingRunSettingsTemplate = true;
                            retTemplate = ARRunTextTalkItem;
                            break;

                        case "CCRun":
                            isUsingRunSettingsTemplate = true;
                            retTemplate = CCRunTextTalkItem;
                            break;

                        case "CPRRun":
                            isUsingRunSettingsTemplate = true;
                            retTemplate = CPRRunTextTalkItem;
                            break;

                        default:
                            isUsingRunSettingsTemplate = false;
                            break;
                    }

                    // Only the three run subkinds keep their own template. An unmatched value such
                    // as "Other" leaves the flag false, so the result is reset to
                    // GenericTextTalkItem.
                    if (isUsingRunSettingsTemplate == false)
                    {
                        retTemplate = GenericTextTalkItem;
                    }
                } else
                {
                    retTemplate = GenericTextTalkItem;
                }
                break;
        }

        // Returns whichever property was chosen, which is null if that property was never
        // assigned.
        return retTemplate;
    }
}
