// The reward a map node gives, parsed from its tag less "Reward".
public enum RewardType
{
    Upgrade,
    Shop,
    Cards,
    Trinket
}
