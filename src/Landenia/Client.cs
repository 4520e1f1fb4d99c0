namespace Landenia
{
    /// <summary>
    /// A client at runtime: its data and the time left until it makes its next offer. The first
    /// offer comes after one cooldown.
    /// </summary>
    public class Client
    {
        public Client(ClientData data)
        {
            Data = data;
            TimeToNextOffer = data.OfferCooldownSeconds;
        }

        public ClientData Data { get; }

        /// <summary>
        /// Seconds until the next offer; ContractSystem counts it down while the client has room
        /// for another open offer.
        /// </summary>
        public double TimeToNextOffer { get; internal set; }
    }
}
