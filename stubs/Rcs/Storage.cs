// Stand-in for the Rcs SDK's cloud storage (ServiceStorage, Storage.ErrorCode): each account's private and public
// values by key, kept in one local file (Rcs/storage.json in the data folder). Public values of other accounts are
// the ones stored on this device under their ids.
using System.Collections.Generic;

namespace Rcs
{
    public static class Storage
    {
        public enum ErrorCode
        {
            ErrorNoSuchKey,
            ErrorInvalidParameters,
            ErrorNetworkFailure,
            ErrorOther
        }
    }

    public class ServiceStorage
    {
        public delegate void DataSetCallback(string in_key);
        public delegate void DataSetErrorCallback(string in_key, Storage.ErrorCode in_errorCode);
        public delegate void DataGetCallback(string in_key, string in_value);
        public delegate void DataGetErrorCallback(string in_key, Storage.ErrorCode in_errorCode);
        /// <summary>Account id to value, for the accounts that have a value under the key.</summary>
        public delegate void DataByAccountIdGetCallback(string in_key, StringDict in_accountToValue);

        private class StorageFile
        {
            public Dictionary<string, StringDict> Private = new Dictionary<string, StringDict>();
            public Dictionary<string, StringDict> Public = new Dictionary<string, StringDict>();
        }

        private const string k_storageFile = "storage.json";
        private static StringDict Values(Dictionary<string, StringDict> in_byAccount, string in_accountId)
        {
            StringDict values;
            if (!in_byAccount.TryGetValue(in_accountId, out values))
            {
                values = new StringDict();
                in_byAccount[in_accountId] = values;
            }
            return values;
        }

        private void Set(bool in_public, string in_key, string in_value, DataSetCallback in_successCallback, DataSetErrorCallback in_errorCallback)
        {
            if (string.IsNullOrEmpty(in_key))
            {
                if (in_errorCallback != null) in_errorCallback(in_key, Storage.ErrorCode.ErrorInvalidParameters);
                return;
            }

            StorageFile file = LocalFiles.Load<StorageFile>(k_storageFile);
            Values(in_public ? file.Public : file.Private, ServiceSession.LocalAccountId)[in_key] = in_value ?? string.Empty;
            LocalFiles.Save(k_storageFile, file);
            if (in_successCallback != null) in_successCallback(in_key);
        }

        private void Get(bool in_public, string in_key, DataGetCallback in_successCallback, DataGetErrorCallback in_errorCallback)
        {
            StorageFile file = LocalFiles.Load<StorageFile>(k_storageFile);
            string value;
            if (in_key != null && Values(in_public ? file.Public : file.Private, ServiceSession.LocalAccountId).TryGetValue(in_key, out value))
            {
                if (in_successCallback != null) in_successCallback(in_key, value);
            }
            else if (in_errorCallback != null)
            {
                in_errorCallback(in_key, in_key == null ? Storage.ErrorCode.ErrorInvalidParameters : Storage.ErrorCode.ErrorNoSuchKey);
            }
        }

        public void SetPrivateData(string in_key, string in_value, DataSetCallback in_successCallback, DataSetErrorCallback in_errorCallback)
        {
            Set(false, in_key, in_value, in_successCallback, in_errorCallback);
        }

        public void SetPublicData(string in_key, string in_value, DataSetCallback in_successCallback, DataSetErrorCallback in_errorCallback)
        {
            Set(true, in_key, in_value, in_successCallback, in_errorCallback);
        }

        /// <summary>A key with no value gives the error callback with ErrorNoSuchKey.</summary>
        public void GetPrivateData(string in_key, DataGetCallback in_successCallback, DataGetErrorCallback in_errorCallback)
        {
            Get(false, in_key, in_successCallback, in_errorCallback);
        }

        /// <summary>One public key of several accounts; accounts with no value under it are left out.</summary>
        public void GetPublicDataByAccountIds(IEnumerable<string> in_accountIds, string in_key, DataByAccountIdGetCallback in_successCallback, DataGetErrorCallback in_errorCallback)
        {
            if (in_accountIds == null || string.IsNullOrEmpty(in_key))
            {
                if (in_errorCallback != null) in_errorCallback(in_key, Storage.ErrorCode.ErrorInvalidParameters);
                return;
            }

            StorageFile file = LocalFiles.Load<StorageFile>(k_storageFile);
            StringDict result = new StringDict();
            foreach (string accountId in in_accountIds)
            {
                StringDict values;
                string value;
                if (accountId != null && file.Public.TryGetValue(accountId, out values) && values.TryGetValue(in_key, out value))
                {
                    result[accountId] = value;
                }
            }
            if (in_successCallback != null) in_successCallback(in_key, result);
        }
    }
}
