/*
 * Base for the config services: gives subclasses one lazily created AdWaterfallParser and a fixed
 * "-android" suffix that RemoteConfigService appends to its platform-specific keys.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public abstract class BaseConfigService
{
    protected AdWaterfallParser _waterfallParser;

    protected BaseConfigService() {}

    protected AdWaterfallParser WaterfallParser
    {
        get
        {
            if (_waterfallParser == null)
                _waterfallParser = new AdWaterfallParser();
            return _waterfallParser;
        }
    }

    protected string PlatformSuffix
    {
        get { return "-android"; }
    }
}
