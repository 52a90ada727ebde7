var ucsub = 1;
