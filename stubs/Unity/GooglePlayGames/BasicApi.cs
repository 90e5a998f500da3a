// Stand-in for the Google Play Games plugin's GooglePlayGames.BasicApi: the client configuration and data source.
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }

    public enum DataSource
    {
        ReadCacheOrNetwork,
    }
}
