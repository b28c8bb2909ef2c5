/*
 * A list item for one track meta configuration, with its localized name computed once at
 * construction. A single click asks the selector context to show the track's info; a double click
 * asks it to load the track.
 */
using UnityEngine;
using TrackLayout.Data;
using DB.Meta;
using DB;

public class TrackConfigMetaItem : BaseListItem
{
    public UISelectorTrackMetaConfigContext context { get; private set; }
    public TrackMetaConfig meta { get; private set; }    
    public string text { get; private set; }

    public TrackConfigMetaItem( UISelectorTrackMetaConfigContext context, TrackMetaConfig meta )
    {
        this.context = context;
        this.meta = meta;      
        this.text = meta.GetLocalizedName();
    }

    public override void OnClick()
    {
        base.OnClick();
        context.SetTrackInfo(this);
    }

    public override void OnDoubleClick()
    {
        base.OnDoubleClick();
        context.LoadTrack(this);
    }
}
