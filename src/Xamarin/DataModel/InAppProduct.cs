/*
 * Mutable holder for five product strings, reached only through paired set and get methods.
 * Nothing is checked on the way in, and every field is null until its setter runs.
 */
namespace Xamarin.DataModel
{
    public class InAppProduct
    {
        private string description, title, type, productid,prize;

        public void setDescription(string Description)
        {
            this.description = Description;
        }
        public void setTitle(string Title)
        {
            this.title = Title;
        }
        public void setType(string Type)
        {
            this.type = Type;
        }
        public void setProductID(string ProductID)
        {
            this.productid = ProductID;
        }
        /// <summary>
        /// The price is kept exactly as the text passed in. It is not parsed into a number or a
        /// currency.
        /// </summary>
        public void setPrize(string Prize)
        {
            this.prize = Prize;
        }


        public string getDescription()
        {
            return description;
        }
        public string getTitle()
        {
            return title;
        }
        public string getType()
        {
            return type;
        }
        public string getProductID()
        {
            return productid;
        }
        public string getPrize()
        {
            return prize;
        }

    }
}
