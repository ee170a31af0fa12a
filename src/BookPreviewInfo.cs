/*
 * A book's preview bundle and what the menu reads from it: the cover, the name and descriptions,
 * the slider banner and the look of an offer's slider plate.
 */
using UnityEngine;
using Newtonsoft.Json;

public class BookPreviewInfo
{
    public AssetBundle PreviewBundle;

    private Sprite Cover;
    private AJLocalizInJSONFile Descriptions;

    public Sprite GetPreviewCover()
    {
        if (Cover == null)
        {
            Cover = PreviewBundle.LoadAsset<Sprite>("cover");
        }
        return Cover;
    }

    public AJLocalizInJSONFile GetDescriptions()
    {
        if (Descriptions == null)
        {
            TextAsset _file = PreviewBundle.LoadAsset<TextAsset>("descriptions");
            Descriptions = JsonConvert.DeserializeObject<AJLocalizInJSONFile>(_file.text);
        }
        return Descriptions;
    }

    public Sprite GetSliderBanner()
    {
        return PreviewBundle.LoadAsset<Sprite>("slider_banner");
    }

    public BOfferUISliderData GetSliderOfferData(string _sprite_name, string _view_filename)
    {
        BOfferUISliderData _data = new BOfferUISliderData();
        _data.ViewJSON = JsonConvert.DeserializeObject<BOfferViewFile>(PreviewBundle.LoadAsset<TextAsset>(_view_filename).text);
        _data.SlideBckg = PreviewBundle.LoadAsset<Sprite>(_sprite_name);
        _data.Font = PreviewBundle.LoadAsset<Font>("font");
        return _data;
    }
}
