var uc = 1;
