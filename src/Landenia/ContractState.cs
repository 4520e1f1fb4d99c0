/*
 * Stages a contract can be in, from offer to outcome.
 */
namespace Landenia
{
    public enum ContractState { Offered, Active, Delivered, Failed, Expired }
}
