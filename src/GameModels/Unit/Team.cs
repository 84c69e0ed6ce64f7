/*
 * Gives the layer number for a team color: red gets 7, while blue and any other color get 6.
 */
namespace GameModels.Unit
{
    public static class Team
    {
        /// ------------------------------------------------------
        /// <summary>
        ///     チームカラーに対応するレイヤー番号を返す
        /// </summary>
        /// <param name="teamColor"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static int Layer(Enums.TeamColor teamColor)
        {
            switch (teamColor)
            {
                case Enums.TeamColor.TeamBlue:
                    return 6;
                case Enums.TeamColor.TeamRed:
                    return 7;
                // An unlisted color therefore shares blue's layer instead of failing.
                default:
                    return 6;
            }
        }
    }
}
