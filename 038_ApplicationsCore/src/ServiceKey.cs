/*
 * Identifies a service by a name plus the full name of the generic type argument. Equality and
 * hashing use only those two strings, so keys built separately for the same type and name match
 * when used as dictionary keys.
 */
using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public sealed class ServiceKey<T> : IServiceKey<T>, IServiceKey
    {
        #region Properties

        private string name;
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.name = value;
            }
        }

        private string type;
        /// <summary>
        /// FullName of T, fixed at construction.
        /// </summary>
        public string Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.type;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.type = value;
            }
        }

        private Type targetType;
        public Type TargetType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.targetType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.targetType = value;
            }
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return 
                (Name == null ? 0 : Name.GetHashCode() * 3) + 
                (Type == null ? 0 : Type.GetHashCode() * 5);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj != null &&
                obj.GetType().IsGenericType && 
                obj.GetType().GetGenericTypeDefinition().Equals(typeof(ServiceKey<>)))
            {
                var serviceKey = obj as ServiceKey<T>;
                if (serviceKey != null)
                {
                    result =
                        serviceKey.Name == this.Name &&
                        serviceKey.Type == this.Type;
                }
            }

            return result;
        }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ServiceKey(string name = "")
        {
            this.Name = name;
            this.TargetType = typeof(T);
            this.Type = this.TargetType.FullName;
        }

        #endregion
    }
}
