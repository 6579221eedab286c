// Namespaces the store's files import, of which no type is used.
namespace BookStore.Structure.Direct
{
}

namespace BookStore.M5
{
}

namespace BookStore.NetSystem
{
}

namespace Store.Purchase
{
}

namespace Common.Json
{
}
