namespace Landenia
{
    /// <summary>
    /// An order for one monster. RemainingTime counts the offer's time while Offered and the
    /// delivery time while Active; ContractSystem sets the state.
    /// </summary>
    public class Contract
    {
        public Contract(Client client, MonsterData monster, double reward, double penalty, double offerTime)
        {
            Client = client;
            Monster = monster;
            Reward = reward;
            Penalty = penalty;
            RemainingTime = offerTime;
            State = ContractState.Offered;
        }

        public Client Client { get; }
        public MonsterData Monster { get; }
        public double Reward { get; }
        public double Penalty { get; }
        public double RemainingTime { get; internal set; }
        public ContractState State { get; internal set; }
    }
}
