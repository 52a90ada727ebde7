var hweb = 1;
