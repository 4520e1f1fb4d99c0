namespace Landenia
{
    /// <summary>
    /// One growth cradle: idle, growing, stopped or ready, exactly one at a time. Only
    /// ProductionSystem changes the state; outside idle a monster is always selected.
    /// </summary>
    public class Cradle
    {
        private enum CradleState
        {
            Idle,
            Growing,
            Stopped,
            Ready,
        }

        private CradleState _state = CradleState.Idle;

        public Cradle(CradleData data)
        {
            Data = data;
        }

        public CradleData Data { get; }
        public MonsterData SelectedMonster { get; private set; }

        /// <summary>
        /// Seconds grown so far, at most the selected monster's GrowthDuration.
        /// </summary>
        public double Progress { get; private set; }

        public bool IsIdle => _state == CradleState.Idle;
        public bool IsGrowing => _state == CradleState.Growing;
        public bool IsStopped => _state == CradleState.Stopped;
        public bool IsReady => _state == CradleState.Ready;

        /// <summary>
        /// A stopped cradle restarted with the same monster keeps its progress; anything else
        /// starts from zero.
        /// </summary>
        internal void Start(MonsterData monster)
        {
            if (!IsStopped || SelectedMonster != monster)
                Progress = 0;

            SelectedMonster = monster;
            _state = CradleState.Growing;
        }

        internal void Stop()
        {
            _state = CradleState.Stopped;
        }

        internal void Grow(double deltaTime)
        {
            Progress += deltaTime;
            if (Progress < SelectedMonster.GrowthDuration)
                return;

            Progress = SelectedMonster.GrowthDuration;
            _state = CradleState.Ready;
        }

        /// <summary>
        /// Called once the grown monster is in storage. The monster stays selected so the menu can
        /// offer it again.
        /// </summary>
        internal void Empty()
        {
            Progress = 0;
            _state = CradleState.Idle;
        }
    }
}
