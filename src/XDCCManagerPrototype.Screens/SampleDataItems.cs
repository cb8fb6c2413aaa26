using System.Collections.ObjectModel;

namespace Expression.Blend.SampleData.SampleDataSource
{
    public class Transfers : ObservableCollection<TransfersItem>
    {
    }

    /// <summary>
    /// The items of the lists; the screens read none of their members, so each is empty.
    /// </summary>
    public class ServedFilesItem
    {
    }

    public class AvailableFilesItem
    {
    }

    public class ServersItem
    {
    }

    public class AddressesItem
    {
    }

    public class LocalFilesItem
    {
    }

    public class DistantFilesItem
    {
    }

    public class QueueItem
    {
    }

    public class LocalPathsItem
    {
    }

    public class DistantPathsItem
    {
    }

    public class ActionsItem
    {
    }

    public class TransfersItem
    {
    }
}
